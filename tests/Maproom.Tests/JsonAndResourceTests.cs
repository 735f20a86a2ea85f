/*
 * Checks that the JSON helpers give false or null on bad input, and that each startup class
 * installs a resolver serving its embedded assembly. The resolver test runs in a separate
 * AppDomain whose base folder holds only two assemblies, and results come back through domain
 * data.
 */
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
            // The truncated text gives false; the valid one appends to the list rather than
            // replacing it, so the count becomes two.
            Assert.True(Deserialize.DeserializeToList("[{\"name\":\"added\"}]", ref templates));
            Assert.Equal(2, templates.Count);

            // An item that is no object passes DeserializeToList's check but not ParseFromString's.
            Assert.Throws<Newtonsoft.Json.JsonSerializationException>(() => Deserialize.DeserializeToList("[1]", ref templates));
            Assert.False(JsonTools.ParseFromString("[1]", ref templates));
            Assert.False(JsonTools.ParseFromFile(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json"), ref templates));

            // An empty array gives a default license whose account type is "free"; unreadable text
            // gives null.
            Assert.Equal("free", Deserialize.DeserializeFirst<license>("[]").accounttype);
            Assert.Null(Deserialize.DeserializeFirst<license>("[{"));
            Assert.Null(Deserialize.DeserializeSingle<license>("{\"email\""));
        }

        // Run in a domain whose folder holds only the library and the tests, so the embedded
        // assembly can come only from the handler.
        private static void LoadThroughResolver()
        {
            // DoCallBack runs this static method inside the other domain, and only AppDomain data
            // crosses back. Creating the startup type comes first so that its handler is in place
            // before the loads.
            AppDomain domain = AppDomain.CurrentDomain;
            Activator.CreateInstance(Type.GetType((string)domain.GetData("startup")));
            Assembly loaded = Assembly.Load((string)domain.GetData("embedded"));
            domain.SetData("loaded", loaded.GetName().Name);
            // Loading the same name twice must yield the same Assembly object, so the handler
            // loads it only once.
            domain.SetData("once", ReferenceEquals(loaded, Assembly.Load((string)domain.GetData("embedded"))));
            // The handler answers no other name, so this load fails as usual.
            try { Assembly.Load("NoSuchAssembly"); }
            catch (FileNotFoundException) { domain.SetData("other", "not found"); }
        }

        [Theory]
        [InlineData(typeof(Startup), "Newtonsoft.Json")]
        [InlineData(typeof(ProjectionStartup), "DotSpatial.Projections")]
        [InlineData(typeof(MixPanel), "Mixpanel")]
        public void ResolverLoadsItsEmbeddedAssemblyOnceAndNoOther(Type startup, string embedded)
        {
            using (var folder = new TempFolder())
            {
                foreach (Assembly assembly in new[] { startup.Assembly, typeof(JsonAndResourceTests).Assembly })
                    File.Copy(assembly.Location, folder.Combine(Path.GetFileName(assembly.Location)));
                // ApplicationBase decides where the new domain probes, so only the two copies can
                // be found there.
                AppDomain domain = AppDomain.CreateDomain("resolver", null, new AppDomainSetup { ApplicationBase = folder.Path });
                try
                {
                    domain.SetData("startup", startup.AssemblyQualifiedName);
                    domain.SetData("embedded", embedded);
                    domain.DoCallBack(LoadThroughResolver);
                    Assert.Equal(embedded, domain.GetData("loaded"));
                    Assert.Equal(true, domain.GetData("once"));
                    Assert.Equal("not found", domain.GetData("other"));
                }
                finally
                {
                    AppDomain.Unload(domain);
                }
            }
        }
    }
}
