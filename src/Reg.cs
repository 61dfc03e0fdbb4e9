/*
 * Decides whether the program runs as registered or in trial mode. CheckRegFile finds the
 * registration XML file, reads it through ParseRegFile and re-derives a code from each register
 * element's name attribute via CheckCodes and MakeRegCode, comparing it with the element's code
 * attribute. MakeRegCode passes the name and the fixed application code through the same three
 * string mutations, then merges the two results. CheckTrial works on its own, keeping a start time
 * and a last-seen time under the current user's registry and returning the whole days left in the
 * trial. No fields are kept, so each call works from the file or registry alone.
 */
using System;
using System.Xml;
using System.IO;
using Microsoft.Win32;

namespace VMon
{
    public class Reg
    {
        //registration required dialog messages
        public const string sREGISTERMSG1 = "This feature is only available in the registered version of VMon.\n\nRegistration only costs 5.99 GBP (~ 10.00 USD) and helps support future versions.\n";
        public const string sREGISTERMSG2 = "Please register your copy of VMon.\n\nRegistration only costs 5.99 GBP (~ 10.00 USD) and helps support future versions.\n";

        //Registration
        private const string sAPPCODE = "VMON";
        private const string sREGCFG = "reg.xml";
        private const string sREGISTERELEMENT = "register";
        private const string sCODEATT = "code";
        private const string sNAMEATT = "name";

        //Trial
        private const int iTRIALPER = 30;

        public Reg()
        {

        }

        /// <summary>
        /// Treats sLocation as a folder and appends the file name, adding a backslash only when one
        /// is missing, so "C:\App" and "C:\App\" give the same path.
        /// </summary>
        public static string GetRegFile(string sLocation)
        {
            string sFile;

            if (sLocation.EndsWith("\\"))
                sFile = sLocation + sREGCFG;
            else
                sFile = sLocation + "\\" + sREGCFG;

            return sFile;
        }

        /// <summary>
        /// Returns the trial days left, from iTRIALPER on first use down to 0. The sFilePath
        /// argument is not read.
        /// </summary>
        public int CheckTrial(string sFilePath)
        {
            int iDays = 0;
            RegistryKey rkC = Registry.CurrentUser;
            rkC = rkC.OpenSubKey("Software", true);

            RegistryKey rkH = null;

            try
            {
                rkH = rkC.OpenSubKey("LORLEDOR", true);
            }
            catch (Exception xc)
            {
                rkH = null;
            }

            // No key yet means first run: both values are set to the same time and the full trial
            // is granted. If creating the key fails, 0 is returned.
            if (rkH == null)
            {
                try
                {
                    //Do Trial Start
                    DateTime dtTemp = DateTime.Now;
                    rkH = rkC.CreateSubKey("LORLEDOR");
                    rkH.SetValue("vid", "" + dtTemp.ToFileTime());
                    rkH.SetValue("vad", "" + dtTemp.ToFileTime());

                    iDays = iTRIALPER;
                }
                catch (Exception xc)
                {
                    iDays = 0;
                }
            }
            else
            {
                DateTime dtNow = DateTime.Now;
                try
                {
                    // The first run stores the times as strings and later calls store them as
                    // numbers; ToString then Int64.Parse reads both forms. A missing or unparsable
                    // value throws into the catch below.
                    DateTime dtStart = DateTime.FromFileTime(Int64.Parse(rkH.GetValue("vid").ToString()));
                    DateTime dtCheck = DateTime.FromFileTime(Int64.Parse(rkH.GetValue("vad").ToString()));
                    DateTime dtEnd = dtStart.AddDays(iTRIALPER);

                    //save date in case they go back
                    rkH.SetValue("vad", dtNow.ToFileTime());

                    //Check for date meddling
                    int restrictedDate = dtStart.CompareTo(dtNow);
                    // A start time later than now, a last-seen time later than now, or a start
                    // later than the last-seen time all mean the clock went backwards. Each case
                    // moves the start to a fixed early date so that later calls also find the
                    // trial over.
                    if (restrictedDate > 0)
                    {
                        rkH.SetValue("vid", DateTime.Parse("1/1/1901").ToFileTime());
                        iDays = 0;
                    }
                    else
                    {
                        restrictedDate = dtCheck.CompareTo(dtNow);
                        if (restrictedDate > 0)
                        {
                            rkH.SetValue("vid", DateTime.Parse("1/1/1901").ToFileTime());
                            iDays = 0;
                        }
                        else
                        {
                            restrictedDate = dtStart.CompareTo(dtCheck);
                            if (restrictedDate > 0)
                            {
                                rkH.SetValue("vid", DateTime.Parse("1/1/1901").ToFileTime());
                                iDays = 0;
                            }
                            else
                            {
                                restrictedDate = dtEnd.CompareTo(dtNow);

                                if (restrictedDate < 0)
                                {
                                    iDays = 0;
                                }
                                else
                                {
                                    // Counts from midnight today, so partial days are dropped.
                                    // Example: a start at 10:00 on day 0 ends at 10:00 on day 30;
                                    // at 15:00 on day 5 the span is 25 days 10 hours, giving 25.
                                    TimeSpan sDays = dtEnd.Subtract(dtNow.Date);
                                    iDays = sDays.Days;
                                }
                            }
                        }
                    }
                }
                catch (Exception xc)
                {
                    // Unreadable stored values are treated like tampering: the start is reset to
                    // the early date, the last-seen time is refreshed, and 0 is returned.
                    rkH.SetValue("vid", DateTime.Parse("1/1/1901").ToFileTime());
                    rkH.SetValue("vad", dtNow.ToFileTime());
                    iDays = 0;
                }
            }

            return iDays;
        }

        public bool CheckRegFile(string sLocation)
        {
            Stream oReader;
            string sFile;

            // A path ending in ".xml" in any case is used as given; anything else is treated as a
            // folder and resolved with GetRegFile.
            if (!sLocation.ToLower().EndsWith(".xml"))
                sFile = GetRegFile(sLocation);
            else
                sFile = sLocation;

            FileInfo fInfo = new FileInfo(sFile);

            if (fInfo.Exists)
            {
                try
                {
                    oReader = File.OpenRead(sFile);
                    try
                    {
                        // The finally block closes the stream even on this return. A missing file
                        // or an IOException gives false.
                        return ParseRegFile(oReader);
                    }
                    finally
                    {
                        oReader.Close();
                        oReader = null;
                    }
                }
                catch (IOException ex)
                {
                    Console.WriteLine("error occured: " + ex.Message);
                    return false;
                }
            }               
            else
                return false;
        }

        /// <summary>
        /// Scans the whole stream, and each register element overwrites bHasReg, so the last one in
        /// the file decides. On an XmlException the result stands as it was before the error.
        /// </summary>
        private bool ParseRegFile(System.IO.Stream oStream)
        {
            string sCode;
            XmlTextReader oXmlReader;
            Reg oReg;
            bool bHasReg = false;

            try
            {
                oXmlReader = new XmlTextReader(oStream);
                // With no resolver, the reader does not fetch external resources named in the
                // document.
                oXmlReader.XmlResolver = null;
                while (oXmlReader.Read())
                {
                    XmlNodeType nType = oXmlReader.NodeType;

                    if (nType == XmlNodeType.Element &&  oXmlReader.Name.Equals(sREGISTERELEMENT))
                    {
                        // The code attribute is read first, then the reader moves to name, whose
                        // value is passed as the name in CheckCodes.
                        oXmlReader.MoveToAttribute(sCODEATT);
                        sCode = oXmlReader.Value;
                        oXmlReader.MoveToAttribute(sNAMEATT);
                        oReg = new Reg();
                        bHasReg = oReg.CheckCodes(oXmlReader.Value, sCode);
                    }  
                }
            }
            catch (XmlException ex)
            {
                Console.WriteLine("error occured: " + ex.Message);
            }

            return bHasReg;

        }

        private bool CheckCodes(string sName, string sCode)
        {
            // Ordinal, case-sensitive comparison of the derived code with the stored one.
            if (MakeRegCode(sName, sAPPCODE).Equals(sCode))
                return true;
            else
                return false;
        }

        /// <summary>
        /// The name and the application code go through identical steps; AppNameMutation then uses
        /// the name's digits as positions and the application code's digits only as a summed
        /// offset.
        /// </summary>
        private string MakeRegCode(string sName, string sAppCode)
        {
            string sMutant, sMutant2;

            //Process reg info first
            sMutant = FirstMutation(sName);
            sMutant = SecondMutation(sMutant);
            sMutant = ThirdMutation(sMutant);

            //Process AppCode second
            sMutant2 = FirstMutation(sAppCode);
            sMutant2 = SecondMutation(sMutant2);
            sMutant2 = ThirdMutation(sMutant2);

            //Put them together in new string
            return (AppNameMutation(sMutant, sMutant2));
        }

        /// <summary>
        /// Reverses the order of the characters in the string,
        /// leaving out the first character, and upper-cases the result
        /// (a, b, c, d) would be (D, C, B)
        /// </summary>
        /// <param name="sString"></param>
        /// <returns></returns>
        private string FirstMutation(string sString)
        {
            int iCount;
            string sTemp;
            char[] cArray = sString.ToCharArray();

            sTemp = "";
            // Stops before index 0, so a one-character or empty string yields an empty result.
            for (iCount = sString.Length - 1; iCount > 0; iCount--)
                sTemp = sTemp + cArray[iCount];

            return sTemp.ToUpper();
        }

        /// <summary>
        /// Takes each character in the string and gets the
        /// HashCode for that character.  It then builds the
        /// new string by concatonating the hascode values together
        /// </summary>
        /// <param name="sString"></param>
        /// <returns></returns>
        private string SecondMutation(string sString)
        {
            string sTemp = "";
            int iCount;
            char[] cArray = sString.ToCharArray();

            for (iCount = 0; iCount < sString.Length; iCount++)
                sTemp = sTemp + cArray[iCount].GetHashCode();

            return sTemp;
        }

        /// <summary>
        /// Takes each digit, adds it to the following digit,
        /// multiplies that number by the digit's index and
        /// concatenates the results
        /// (1, 4, 6, 1) ==> (1 + 4) * 0, (4 + 6) * 1, (6 + 1) * 2
        /// </summary>
        /// <param name="sString"></param>
        /// <returns></returns>
        private string ThirdMutation(string sString)
        {
            int iCount;
            string sTemp = "";
            char[] cArray = sString.ToCharArray();

            // Produces one value per adjacent pair, so the result has one fewer value than the
            // input. Example: "1461" gives 0, 10 and 14, joined as "01014".
            for (iCount = 0; iCount < cArray.Length - 1; iCount++)
                sTemp = sTemp + ((int.Parse("" + cArray[iCount]) + int.Parse("" + cArray[iCount + 1])) * iCount);
            return sTemp;

        }

        /// <summary>
        /// For each digit of the first string, adds the sum of all
        /// digits of the app code, multiplies that by the digit's index
        /// and concatenates the results
        /// </summary>
        /// <param name="sString"></param>
        /// <param name="sAppCode"></param>
        /// <returns></returns>
        private string AppNameMutation(string sString, string sAppCode)
        {
            int iCount, jCount;
            char[] cArray;
            char[] cCode;
            string sTemp = "";

            cArray = sString.ToCharArray();
            cCode = sAppCode.ToCharArray();

            for (iCount = 0; iCount < cArray.Length; iCount++)
            {
                int iCode = int.Parse("" + cArray[iCount]);

                // The digit sum of sAppCode is the same on every pass. Example: sString "23" and
                // sAppCode "11" give (2+2)*0 and (3+2)*1, joined as "05".
                for (jCount = 0; jCount < cCode.Length; jCount++)
                    iCode += int.Parse("" + cCode[jCount]);

                sTemp = sTemp + (iCode * iCount);
            }

            return sTemp;
        }
    }
}
