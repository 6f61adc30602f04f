/*
 * Round-trips a settings object through the persistence manager and through XmlSerializer. It
 * covers nullable, array, enum, list, dictionary and nested values. TestSettings raises
 * PropertyChanged when Name is set, and the manager writes the file then. A missing file loads the
 * values from ApplyDefaults. A truncated file throws XmlException, unless the manager is created
 * with deleteFileOnError, which loads defaults instead.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using Syraren.Utilities.Persistence;
using Xunit;

namespace Foundation.Tests
{
    public enum Speed { Slow, Fast }

    public class Limits : ISerializable
    {
        /// <summary>
        /// Nullable, so the tests can check that a null value comes back as null and is not
        /// replaced by the default of 7.
        /// </summary>
        public int? Max { get; set; }
        public double[] Steps { get; set; }

        public void ApplyDefaults()
        {
            // The missing-file test expects exactly this 7.
            Max = 7;
            Steps = new double[0];
        }
    }

    public class TestSettings : ISerializable, INotifyPropertyChanged
    {
        private string m_name;

        /// <summary>
        /// The constructor applies defaults, so Recent, Tunes and Limits exist before anything is
        /// loaded; the Add calls and the Tunes[3] write in the first test rely on this.
        /// </summary>
        public TestSettings() { ApplyDefaults(); }

        public event PropertyChangedEventHandler? PropertyChanged;

        public string Name
        {
            get => m_name;
            // Only Name raises PropertyChanged. The first test therefore sets Name last, after the
            // other values it expects to read back.
            set { m_name = value; Changed(); }
        }

        public double Gain { get; set; }
        public Speed Speed { get; set; }
        public Limits Limits { get; set; }
        public List<string> Recent { get; set; }
        public Dictionary<int, byte[]> Tunes { get; set; }

        public void ApplyDefaults()
        {
            // Sets the field, not the property, so applying defaults raises no change event.
            m_name = "default";
            Gain = 1;
            Speed = Speed.Slow;
            Limits = new Limits();
            Limits.ApplyDefaults();
            Recent = new List<string>();
            Tunes = new Dictionary<int, byte[]>();
        }

        /// <summary>
        /// CallerMemberName fills in "Name" when Changed is called from that setter.
        /// </summary>
        private void Changed([CallerMemberName] string name = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    public class PersistenceTests
    {
        [Fact]
        public void SavedSettingsLoadBack()
        {
            // A new GUID in each context keeps test runs from sharing a settings file.
            var context = "Foundation.Tests." + Guid.NewGuid().ToString("N");
            var factory = PersistenceManagerFactory.Instance();
            string path;

            using (var manager = factory.Create<TestSettings>(context))
            {
                path = manager.FilePath;
                var s = manager.Persisted;
                s.Gain = 1.5e-7;
                s.Speed = Speed.Fast;
                // A null Max and a negative step check that both survive the round trip.
                s.Limits = new Limits { Max = null, Steps = new[] { 0.25, -3 } };
                s.Recent.Add("a.cfg");
                s.Recent.Add("b.cfg");
                s.Tunes[3] = new byte[] { 1, 2 };
                // A property change writes the file at once.
                s.Name = "axis";
                Assert.True(File.Exists(path));
            }

            try
            {
                // The second manager uses the same context, so it reads the file written above.
                using var reloaded = factory.Create<TestSettings>(context);
                var s = reloaded.Persisted;
                Assert.Equal("axis", s.Name);
                Assert.Equal(1.5e-7, s.Gain);
                Assert.Equal(Speed.Fast, s.Speed);
                Assert.Null(s.Limits.Max);
                Assert.Equal(new[] { 0.25, -3 }, s.Limits.Steps);
                Assert.Equal(new[] { "a.cfg", "b.cfg" }, s.Recent);
                Assert.Equal(new byte[] { 1, 2 }, s.Tunes[3]);
            }
            finally
            {
                // Deletes the folder the manager chose for the file. Doing this in finally cleans
                // up even when an assertion fails.
                Directory.Delete(Path.GetDirectoryName(path)!, true);
            }
        }

        [Fact]
        public void MissingFileLoadsDefaultsAndBrokenFileIsReplacedOnRequest()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var path = Path.Combine(folder, "settings.xml");

            try
            {
                // No file exists at this path yet, so Deserialize returns the defaults: Name
                // "default" and Max 7.
                var loaded = new XmlSerializer<TestSettings>(path).Deserialize();
                Assert.Equal("default", loaded.Name);
                Assert.Equal(7, loaded.Limits.Max);

                Directory.CreateDirectory(folder);
                // Truncated XML. Without the delete option, loading it throws instead of falling
                // back to defaults.
                File.WriteAllText(path, "<TestSettings><Name>");
                Assert.Throws<System.Xml.XmlException>(() => new XmlSerializer<TestSettings>(path).Deserialize());
            }
            finally
            {
                Directory.Delete(folder, true);
            }

            var context = "Foundation.Tests." + Guid.NewGuid().ToString("N");
            var factory = PersistenceManagerFactory.Instance();
            string brokenPath;
            // This first manager is used only to learn the file path, and it is disposed before
            // the file is overwritten.
            using (var first = factory.Create<TestSettings>(context))
            {
                brokenPath = first.FilePath;
            }
            File.WriteAllText(brokenPath, "<TestSettings><Name>");
            try
            {
                // With deleteFileOnError the broken file gives way to defaults, so Name reads
                // "default" rather than the call throwing.
                using var manager = factory.Create<TestSettings>(context, deleteFileOnError: true);
                Assert.Equal("default", manager.Persisted.Name);
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(brokenPath)!, true);
            }
        }
    }
}
