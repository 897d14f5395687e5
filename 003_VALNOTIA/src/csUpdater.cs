/*
 * Compares the program's version string with the one reported by a web service and can hand over
 * to an external updater. The service client is built from the binding and endpoint held by the
 * shared csKontrollerSinifi instance. That same instance's surumNo is what the reply is compared
 * against.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;

namespace VALNOTIA
{
    public class csUpdater
    {
        private csKontrollerSinifi kontrollerSinObj;
        public csUpdater(csKontrollerSinifi kontrollerSinNes)
        {
            kontrollerSinObj = kontrollerSinNes;
        }

        /// <summary>
        /// Returns true only when the service's strVal equals surumNo exactly; string == is
        /// ordinal, so "1.2" and "1.2.0" count as different. On any failure the error is appended
        /// to ValnotiaLogs.txt beside the executable, a warning is shown, and true is returned, so
        /// an unreachable service counts as up to date.
        /// </summary>
        public bool surumGuncelmi()
        {
            try
            {

                VALNOTIA.PALMAWS.SertifikaAktivasyonClient client = new VALNOTIA.PALMAWS.SertifikaAktivasyonClient(kontrollerSinObj.bindingAktivBlok, kontrollerSinObj.endPointAktivBlok);
                VALNOTIA.PALMAWS.platanResponse surumCevabi = client.guncelValnotiaVersiyonuAl();

                if (surumCevabi.strVal == kontrollerSinObj.surumNo)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception hata)
            {

                // Errors while logging are swallowed, so the warning and the return value below
                // still follow.
                try
                {

                    string exePath = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
                    using (System.IO.StreamWriter sw = System.IO.File.AppendText(exePath + "\\" + "ValnotiaLogs.txt"))
                    {
                        sw.WriteLine("Tarih : " + DateTime.Now);
                        sw.WriteLine("HATA");
                        sw.WriteLine(hata.Message);
                        sw.WriteLine("INNER");
                        sw.WriteLine(hata.InnerException != null ? hata.InnerException.Message : String.Empty);
                    }

                }
                catch (Exception )
                {
                    
                }

                MessageBox.Show("Sürüm kontrolü yapılamamıştır. İnternet bağlantınızı veya proxy ayarlarınızı kontrol ediniz.", "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return true;
            }
        }

        /// <summary>
        /// Starts ValnotiaUpdaterN4.exe from the startup folder, then ends every process named
        /// VALNOTIA. If Process.Start throws, for example because the updater file is missing, the
        /// error is shown in a message box and no process is killed.
        /// </summary>
        public void surumGuncelle()
        {
            try
            {
                string path = Application.StartupPath + "\\ValnotiaUpdaterN4.exe";
                Process.Start(path);

                foreach (Process process in Process.GetProcesses())
                {
                    if (process.ProcessName == "VALNOTIA")
                    {
                        process.Kill();
                    }
                }
            }
            catch (Exception hata)
            {

                MessageBox.Show(hata.Message);
            }
        }
    }
}
