/*
 * The recent-file list puts each committed file at the top, keeps its maximum, and comes back in
 * the same order when a new manager loads the same list.
 */
using Syraren.Utilities.RecentFiles;
using Xunit;

namespace Utilities.Tests
{
    public class RecentFilesTests
    {
        [Fact]
        public void KeepsOrderAndMaximumAndReloads()
        {
            // A fresh context name for each run keeps this test's stored list apart from any other
            // list under LocalApplicationData. The finally block deletes that folder.
            var context = "RecentFilesTest" + Guid.NewGuid().ToString("N");
            var folder = Directory.CreateTempSubdirectory().FullName;
            var filter = new[] { "Text Files (*.txt)|*.txt" };
            var files = Enumerable.Range(0, 4).Select(i => Path.Combine(folder, $"f{i}.txt")).ToList();
            files.ForEach(f => File.WriteAllText(f, f));
            string listPath = null;
            try
            {
                // The maximum is 3. Committing f0 to f3 leaves f3, f2, f1, with f0 pushed out.
                // Committing f1 again moves it to the top without a duplicate, giving f1, f3, f2.
                var manager = new RecentFileManager(filter, context, "Recent", 3, Environment.SpecialFolder.LocalApplicationData, true);
                int changes = 0;
                manager.RecentFilesChanged.AddHandler((s, e) => changes++);
                foreach (var file in files)
                {
                    manager.ActiveFile = file;
                    manager.CommitActiveFile();
                }
                manager.ActiveFile = files[1];
                manager.CommitActiveFile();

                Assert.Equal(new[] { files[1], files[3], files[2] }, manager.RecentFiles);
                // Each of the five commits raises RecentFilesChanged once, including the re-commit
                // of a file already in the list.
                Assert.Equal(5, changes);

                // A second manager with the same context and name loads the list the first one
                // stored, in the same order.
                var reloaded = new RecentFileManager(filter, context, "Recent", 3, Environment.SpecialFolder.LocalApplicationData, true);
                Assert.Equal(new[] { files[1], files[3], files[2] }, reloaded.RecentFiles);
                reloaded.ActivateMostRecent();
                Assert.Equal(files[1], reloaded.ActiveFile);
                // Set only once the checks pass. It is the folder the test takes to hold the
                // stored list.
                listPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Syraren", context);
            }
            finally
            {
                Directory.Delete(folder, true);
                if (listPath != null && Directory.Exists(listPath))
                {
                    Directory.Delete(listPath, true);
                }
            }
        }
    }
}
