using System;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace bing_rest_response {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://schemas.microsoft.com/search/local/ws/rest/v1")]
    public class ResponseResourceSetsResourceSetResourcesImageryMetadata {
        
        private string imageUrlField;
        
        private string imageWidthField;
        
        private string imageHeightField;
        
        private string zoomMinField;
        
        private string zoomMaxField;
        
        private ResponseResourceSetsResourceSetResourcesImageryMetadataImageUrlSubdomainsString[] imageUrlSubdomainsField;
        
        public string ImageUrl {
            get {
                return this.imageUrlField;
            }
            set {
                this.imageUrlField = value;
            }
        }
        
        public string ImageWidth {
            get {
                return this.imageWidthField;
            }
            set {
                this.imageWidthField = value;
            }
        }
        
        public string ImageHeight {
            get {
                return this.imageHeightField;
            }
            set {
                this.imageHeightField = value;
            }
        }
        
        public string ZoomMin {
            get {
                return this.zoomMinField;
            }
            set {
                this.zoomMinField = value;
            }
        }
        
        public string ZoomMax {
            get {
                return this.zoomMaxField;
            }
            set {
                this.zoomMaxField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("string", typeof(ResponseResourceSetsResourceSetResourcesImageryMetadataImageUrlSubdomainsString))]
        public ResponseResourceSetsResourceSetResourcesImageryMetadataImageUrlSubdomainsString[] ImageUrlSubdomains {
            get {
                return this.imageUrlSubdomainsField;
            }
            set {
                this.imageUrlSubdomainsField = value;
            }
        }
    }
}
