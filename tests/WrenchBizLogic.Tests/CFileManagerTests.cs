using System;
using System.Collections.Generic;
using System.IO;
using WrenchSrvShared;
using Xunit;

namespace WrenchBizLogic.Tests
{
    public class CFileManagerTests
    {
        private static CFileManager NewFileManager(CBaton voBaton)
        {
            return new CFileManager(ref voBaton);
        }

        private static string NewFolder()
        {
            string lsPath = Path.Combine(Path.GetTempPath(), "wrench_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(lsPath);
            return lsPath;
        }

        [Fact]
        public void GetTempFilePath_GivesAFreeNameOrARandomFile()
        {
            string lsBase = NewFolder();
            string lsTemp = string.Empty;
            List<string> llError = new List<string>();
            CFileManager loFiles = NewFileManager(new CBaton());

            Assert.Equal(1, loFiles.GetTempFilePath(1, "a.txt", ref lsBase, ref lsTemp, ref llError));
            Assert.Equal(Path.Combine("TEMP", "T_0_a.txt"), lsTemp);
            File.WriteAllText(Path.Combine(lsBase, lsTemp), "x");
            Assert.Equal(1, loFiles.GetTempFilePath(1, "a.txt", ref lsBase, ref lsTemp, ref llError));
            Assert.Equal(Path.Combine("TEMP", "T_1_a.txt"), lsTemp);
            Assert.Equal(-1, loFiles.GetTempFilePath(1, "/../../a.txt", ref lsBase, ref lsTemp, ref llError));

            string lsRoot = lsBase;
            Assert.Equal(1, loFiles.GetTempFilePath(2, "a.txt", ref lsBase, ref lsTemp, ref llError));
            Assert.Equal(Path.Combine(lsRoot, "TEMP"), lsBase);
            Assert.StartsWith(lsBase, lsTemp);
            Assert.EndsWith(".txt", lsTemp);
        }
    }
}
