/*
 * xUnit tests for the registration-file side of Reg: the reg.xml path it builds, and the false
 * result CheckRegFile gives for a missing, malformed or wrongly coded file. Each test that touches
 * disk works in its own new temporary folder, so no two tests share a file.
 */
using System;
using System.IO;
using Xunit;

namespace VMon
{
    public class RegFileTests
    {
        /// <summary>
        /// A random name under the temp path gives every call a fresh, empty folder.
        /// </summary>
        private static string NewFolder()
        {
            string sFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(sFolder);
            return sFolder;
        }

        [Fact]
        public void GetRegFileAddsRegXmlWithOneBackslash()
        {
            // Inputs with and without a trailing backslash must give the same path, so exactly one
            // separator ends up before reg.xml.
            Assert.Equal("C:\\VMon\\reg.xml", Reg.GetRegFile("C:\\VMon"));
            Assert.Equal("C:\\VMon\\reg.xml", Reg.GetRegFile("C:\\VMon\\"));
        }

        [Fact]
        public void CheckRegFileIsFalseWithoutRegXml()
        {
            Assert.False(new Reg().CheckRegFile(NewFolder()));
        }

        [Fact]
        public void CheckRegFileReadsBrokenRegXmlInFolderAndIsFalse()
        {
            string sFolder = NewFolder();
            // The unclosed tag makes this XML malformed.
            File.WriteAllText(Path.Combine(sFolder, "reg.xml"), "<register name=\"Test User\"");

            // Console output is redirected so the error text CheckRegFile writes can be checked,
            // and the finally restores the original writer even when the assert fails.
            TextWriter oOut = Console.Out;
            StringWriter oWriter = new StringWriter();
            Console.SetOut(oWriter);
            try
            {
                Assert.False(new Reg().CheckRegFile(sFolder));
            }
            finally
            {
                Console.SetOut(oOut);
            }
            Assert.Contains("error occured: ", oWriter.ToString());
        }

        [Fact]
        public void CheckRegFileIsFalseForWrongCode()
        {
            // A full file path is passed here instead of a folder, and a well-formed register
            // entry with code 12345 must still give false.
            string sFile = Path.Combine(NewFolder(), "mine.xml");
            File.WriteAllText(sFile, "<settings><register name=\"Test User\" code=\"12345\" /></settings>");

            Assert.False(new Reg().CheckRegFile(sFile));
        }
    }
}
