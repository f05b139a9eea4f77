using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace IRIS.Utilites
{
    class EncryptDecrypt
    {
        [DllImport("KERNEL32.DLL", EntryPoint = "RtlZeroMemory")]
        public static extern bool ZeroMemory(IntPtr Destination, int Length);
        public static DESCryptoServiceProvider GenerateKey()
        {
            DESCryptoServiceProvider desCrypto = (DESCryptoServiceProvider)DESCryptoServiceProvider.Create();
            byte[] sharedkey = new byte[8] { 0x01, 0x23, 0x45, 0x67, 0x89, 0xAB, 0xCD, 0xEF };
            byte[] IV = new byte[8] { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };
            desCrypto.Key = sharedkey;
            desCrypto.IV = IV;
            return desCrypto;
        }
        public static void EncryptFile(string sInputFilename, string sOutputFilename, DESCryptoServiceProvider sKey)
        {
            FileStream fsInput = new FileStream(sInputFilename, FileMode.Open, FileAccess.Read);
            FileStream fsEncrypted = new FileStream(sOutputFilename, FileMode.Create, FileAccess.Write);
            DESCryptoServiceProvider DES = new DESCryptoServiceProvider();
            DES.Key = sKey.Key;
            DES.IV = sKey.IV;
            ICryptoTransform desEncrypt = DES.CreateEncryptor();
            CryptoStream cryptostream = new CryptoStream(fsEncrypted, desEncrypt, CryptoStreamMode.Write);
            byte[] bytearrayinput = new byte[fsInput.Length];
            fsInput.Read(bytearrayinput, 0, bytearrayinput.Length);
            cryptostream.Write(bytearrayinput, 0, bytearrayinput.Length);
            cryptostream.Close();
            fsInput.Close();
            fsEncrypted.Close();
        }
        public static void DecryptFile(string sInputFilename, string sOutputFilename, DESCryptoServiceProvider sKey)
        {
            DESCryptoServiceProvider DES = new DESCryptoServiceProvider();
            DES.Key = sKey.Key;
            DES.IV = sKey.IV;
            //A 64 bit key and IV is required for this provider.
            //Set secret key For DES algorithm.
            //Set initialization vector.

            //Create a file stream to read the encrypted file back.
            FileStream fsread = new FileStream(sInputFilename, FileMode.Open, FileAccess.Read);
            //Create a DES decryptor from the DES instance.
            ICryptoTransform desdecrypt = DES.CreateDecryptor();
            //Create crypto stream set to read and do a
            //DES decryption transform on incoming bytes.
            CryptoStream cryptostreamDecr = new CryptoStream(fsread, desdecrypt, CryptoStreamMode.Read);
            FileStream fsDecrypted = new FileStream(sOutputFilename, FileMode.Create);
            byte[] buffer = new byte[1024];
            int n;
            while (true)
            {
                n = cryptostreamDecr.Read(buffer, 0, 1024);
                fsDecrypted.Write(buffer, 0, n);
                if (n != 1024) break;
            }
            fsDecrypted.Flush();
            fsDecrypted.Close();
        }
        public static Stream DecryptFile(string sInputFilename, DESCryptoServiceProvider sKey)
        {
            DESCryptoServiceProvider DES = new DESCryptoServiceProvider();
            DES.Key = sKey.Key;
            DES.IV = sKey.IV;
            //A 64 bit key and IV is required for this provider.
            //Set secret key For DES algorithm.
            //Set initialization vector.

            //Create a file stream to read the encrypted file back.
            FileStream fsread = new FileStream(sInputFilename, FileMode.Open, FileAccess.Read);
            //Create a DES decryptor from the DES instance.
            ICryptoTransform desdecrypt = DES.CreateDecryptor();
            //Create crypto stream set to read and do a
            //DES decryption transform on incoming bytes.
            CryptoStream cryptostreamDecr = new CryptoStream(fsread, desdecrypt, CryptoStreamMode.Read);
            byte[] buffer = new byte[1024];
            int n;
            Stream fsDecrypted = new MemoryStream();
            while (true)
            {
                n = cryptostreamDecr.Read(buffer, 0, 1024);
                fsDecrypted.Write(buffer, 0, n);
                if (n != 1024) break;
            }
            fsDecrypted.Position = 0;
            return fsDecrypted;
        }



    }
}
