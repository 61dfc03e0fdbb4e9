/*
 * Prints the path of the registration file for a folder, then checks that folder's registration.
 * If the copy is not registered, it checks the trial and prints the number of days left.
 */
using System;

namespace VMon
{
    public class Program
    {
        //Checks the registration, then the trial, as the program does at its start
        public static void Main(string[] args)
        {
            string sLocation;
            int iDays;

            // The folder comes from the first argument when one is given, otherwise from the
            // application's base directory, so a run with no arguments checks the program's own
            // folder.
            if (args.Length > 0)
                sLocation = args[0];
            else
                sLocation = AppDomain.CurrentDomain.BaseDirectory;

            Console.WriteLine("Registration file: " + Reg.GetRegFile(sLocation));

            Reg oReg = new Reg();
            if (oReg.CheckRegFile(sLocation))
            {
                Console.WriteLine("This copy is registered.");
            }
            else
            {
                Console.WriteLine(Reg.sREGISTERMSG2);
                iDays = oReg.CheckTrial(sLocation);
                Console.WriteLine("Trial days left: " + iDays);

                // Message one is printed only after a count of zero, so it marks a trial that has
                // run out.
                if (iDays == 0)
                    Console.WriteLine(Reg.sREGISTERMSG1);
            }
        }
    }
}
