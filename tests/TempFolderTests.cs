using System;
using System.IO;

namespace Tests
{
    // Base of test classes that write files: a fresh folder under the temp path per test, removed after it.
    public abstract class TempFolderTests : IDisposable
    {
        protected readonly string folder = Path.Combine(Path.GetTempPath(), "tests-" + Guid.NewGuid().ToString("N"));

        protected TempFolderTests()
        {
            Directory.CreateDirectory(folder);
        }

        public virtual void Dispose()
        {
            Directory.Delete(folder, true);
        }

        protected Peru.Uri At(string name)
        {
            return new Peru.Uri(Path.Combine(folder, name));
        }
    }
}
