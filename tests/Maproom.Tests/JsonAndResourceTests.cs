using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using SyviMex.Json;
using SyviMex.Maproom;
using SyviMex.Maproom.Analytics;
using Xunit;

namespace Maproom.Tests
{
    public class JsonAndResourceTests
    {
        [Fact]
        public void JsonHelpersReportBadInputInsteadOfThrowing()
        {
            IList<ImageSourceTemplate> templates = new List<ImageSourceTemplate> { new ImageSourceTemplate("kept") };
            Assert.False(Deserialize.DeserializeToList("[{\"name\":", ref templates));
            Assert.True(Deserialize.DeserializeToList("[{\"name\":\"added\"}]", ref templates));
            Assert.Equal(2, templates.Count);

            // An item that is no object passes DeserializeToList's check but not ParseFromString's.
            Assert.Throws<Newtonsoft.Json.JsonSerializationException>(() => Deserialize.DeserializeToList("[1]", ref templates));
            Assert.False(JsonTools.ParseFromString("[1]", ref templates));
            Assert.False(JsonTools.ParseFromFile(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json"), ref templates));

            Assert.Equal("free", Deserialize.DeserializeFirst<license>("[]").accounttype);
            Assert.Null(Deserialize.DeserializeFirst<license>("[{"));
            Assert.Null(Deserialize.DeserializeSingle<license>("{\"email\""));
        }

        // Run in a domain of its own: the handler answers every failed lookup there.
        private static void LoadThroughResolver()
        {
            Type startup = Type.GetType((string)AppDomain.CurrentDomain.GetData("startup"));
            Activator.CreateInstance(startup);
            AppDomain.CurrentDomain.SetData("loaded", Assembly.Load("NoSuchAssembly").GetName().Name);
        }

        [Theory]
        [InlineData(typeof(Startup), "Newtonsoft.Json")]
        [InlineData(typeof(ProjectionStartup), "DotSpatial.Projections")]
        [InlineData(typeof(MixPanel), "Mixpanel")]
        public void ResolverLoadsItsEmbeddedAssembly(Type startup, string embedded)
        {
            AppDomain domain = AppDomain.CreateDomain("resolver", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.SetData("startup", startup.AssemblyQualifiedName);
                domain.DoCallBack(LoadThroughResolver);
                Assert.Equal(embedded, domain.GetData("loaded"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }
}
