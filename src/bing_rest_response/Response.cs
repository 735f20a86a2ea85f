using System.Xml.Serialization;

namespace bing_rest_response {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://schemas.microsoft.com/search/local/ws/rest/v1")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://schemas.microsoft.com/search/local/ws/rest/v1", IsNullable=false)]
    public class Response {
        
        private ResponseResourceSetsResourceSet[] resourceSetsField;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("ResourceSet", IsNullable=false)]
        public ResponseResourceSetsResourceSet[] ResourceSets {
            get {
                return this.resourceSetsField;
            }
            set {
                this.resourceSetsField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://schemas.microsoft.com/search/local/ws/rest/v1")]
    public class ResponseResourceSetsResourceSet {
        
        private ResponseResourceSetsResourceSetResourcesImageryMetadata[] resourcesField;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("ImageryMetadata", IsNullable=false)]
        public ResponseResourceSetsResourceSetResourcesImageryMetadata[] Resources {
            get {
                return this.resourcesField;
            }
            set {
                this.resourcesField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://schemas.microsoft.com/search/local/ws/rest/v1")]
    public class ResponseResourceSetsResourceSetResourcesImageryMetadataImageUrlSubdomainsString {
        
        private string valueField;
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
}
