using System.IO;
using LanteDex.WordFrame.Install.IO;
using Xunit;

namespace LanteDex.WordFrame.Install.Tests
{
    /// <summary>
    /// LocalCache's folder is process-wide (the Installer sets it too), so these run in the
    /// collection of the tests that set process-wide state.
    /// </summary>
    [Collection("windir")]
    public class LocalCacheTests
    {
        [Fact]
        public void TemplateIsFoundOnlyWhenItsFileHasTheTemplateSize()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            LocalCache.LocalCacheFolder = folder;
            var preset = new WebInstallPresetInfo("blog", "Blog", "A blog", 5, "http://127.0.0.1:8087/templates/blog.wfibackup");

            LocalCache.CheckLocalCache(preset);
            Assert.Equal(Path.Combine(folder, "blog", "blog.wfibackup"), preset.LocalCacheFilePath);
            Assert.False(preset.FoundInLocalCache);

            // A download that stopped part way.
            Directory.CreateDirectory(Path.Combine(folder, "blog"));
            File.WriteAllBytes(preset.LocalCacheFilePath, new byte[3]);
            LocalCache.CheckLocalCache(preset);
            Assert.False(preset.FoundInLocalCache);

            File.WriteAllBytes(preset.LocalCacheFilePath, new byte[5]);
            LocalCache.CheckLocalCache(preset);
            Assert.True(preset.FoundInLocalCache);
        }
    }
}
