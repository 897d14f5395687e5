/*
 * Starts the WinForms application: one csKontrollerSinifi is built, used to check and update the
 * version before any window opens, and then passed with 0 to the main form.
 */
using System;
using System.Windows.Forms;

namespace VALNOTIA
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            csKontrollerSinifi kontroller = new csKontrollerSinifi();
            csUpdater guncelleyici = new csUpdater(kontroller);
            if (!guncelleyici.surumGuncelmi())
            {
                guncelleyici.surumGuncelle();
            }
            Application.Run(new frmBlokajKaldirTCKimlikKarti(0, kontroller));
        }
    }
}
