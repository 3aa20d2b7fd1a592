/*
 * Reads an MSI file named by the first argument through the Windows Installer COM API, opened
 * read-only, and looks up ProductVersion and ProductName in its Property table. It prints the
 * version only when the product name matches the expected literal; otherwise, or on any failure,
 * it prints "Error".
 */
using System;
using System.Runtime.InteropServices;
using WindowsInstaller;
 
namespace JALNENIX.Version
{
    class Program 
    {
        static void Main(string[] args)
        {
            // With no path argument nothing is opened.
            if (args.Length < 1)
            {
                Console.WriteLine("Error");
                return;
            }
            
            try
            {
                // The installer object is created late-bound from its registered ProgID.
                var installer = (Installer)Activator.CreateInstance(Type.GetTypeFromProgID("WindowsInstaller.Installer"));
                var database = installer.OpenDatabase(args[0], MsiOpenDatabaseMode.msiOpenDatabaseModeReadOnly);
                var view = database.OpenView("SELECT* FROM Property WHERE Property = 'ProductVersion'");
                view.Execute();
                // If no row matches, Fetch yields null, the next access throws, and the catch
                // prints Error.
                var record = view.Fetch();
                // Record fields are 1-based: field 1 is the Property column, field 2 its Value.
                var version = record.StringData[2];
                Marshal.ReleaseComObject(record);
                Marshal.ReleaseComObject(view);
                var view2 = database.OpenView("SELECT * FROM Property WHERE Property = 'ProductName'");
                view2.Execute();
                record = view2.Fetch();

                var name = record.StringData[2];

                // COM references are released explicitly instead of waiting for garbage
                // collection.
                Marshal.ReleaseComObject(installer);
                Marshal.ReleaseComObject(database);
                Marshal.ReleaseComObject(view2);
                Marshal.ReleaseComObject(record);
                installer = null;
                database = null;
                record = null;

                // The comparison is exact and case-sensitive.
                if (name != "IDW")
                {
                    Console.WriteLine("Error");
                }
                else
                {
                    Console.WriteLine(version);
                }
            }
            catch (Exception)
            {
                // Failures print the same text as a missing argument or name mismatch.
                Console.WriteLine("Error");
            }          
        }
    }
}
