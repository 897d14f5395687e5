/*
 * Keeps three DLL file names as public string constants.
 */
namespace VALNOTIA
{
    public static class Sabitler
    {
        public const string SIEMENS = "siecap11.dll";
        public const string GEMALTO = "eTPKCS11.dll";
        public const string AKISP11 = "akisp11.dll";
    }
}
