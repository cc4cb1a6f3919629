// Stand-ins for the two CA key devices and their drivers (Hebei CA's signing control, Beijing
// CA's login). No key is plugged in here: each device's key is an RSA key file in CAKeys\
// beside the program. The certificate is the key's public part as base64 text, the signature
// an RSA/SHA1 signature over the text, as base64.
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using ETaxStarTaxGold3Client.Util;

namespace AxHEBCASIGNCTRLLib
{
    /// <summary>
    /// Hebei CA's signing control. Mono's AxHost cannot host controls, so it derives from Control.
    /// Login and Sign return 0 on success, else a code for ErrorMessage.
    /// </summary>
    public class AxHebcaSignCtrl : System.Windows.Forms.Control
    {
        private RSACryptoServiceProvider key;
        private string signature = "";

        public System.Windows.Forms.Control ContainingControl { get; set; }

        public AxHost.State OcxState { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public int Login()
        {
            key = ETaxStarTaxGold3Client.CAKey.Load("HEBCA.xml");
            return key == null ? 1 : 0;
        }

        public int Sign(string text)
        {
            if (key == null)
                return 2;
            signature = ETaxStarTaxGold3Client.CAKey.Sign(key, text);
            return 0;
        }

        public string GetCert()
        {
            return ETaxStarTaxGold3Client.CAKey.Cert(key);
        }

        public string GetSignature()
        {
            return signature;
        }

        public string ErrorMessage(int code)
        {
            return code == 1 ? "未找到河北CA证书" : "证书未登录";
        }
    }
}

namespace AxBJCASECCOMLib
{
    /// <summary>
    /// Beijing CA's control; the program only declares a field of this type.
    /// </summary>
    public class AxBJCASecCOMV2 : System.Windows.Forms.Control
    {
    }
}

namespace ETaxStarTaxGold3Client
{
    /// <summary>
    /// Beijing CA's login: Login returns the certificate, a random text and the signature over it.
    /// </summary>
    public class BJCALogIn : IDisposable
    {
        public ArrayList Login()
        {
            RSACryptoServiceProvider key = CAKey.Load("BJCA.xml");
            if (key == null)
                throw new ApplicationException("未找到北京CA证书");
            string randomString = new Gloser().getRandomString(16);
            return new ArrayList { CAKey.Cert(key), randomString, CAKey.Sign(key, randomString) };
        }

        public void Dispose()
        {
        }
    }

    internal static class CAKey
    {
        /// <summary>
        /// The key in CAKeys\file, or null when that device's key is not there.
        /// </summary>
        public static RSACryptoServiceProvider Load(string file)
        {
            string path = Path.Combine("CAKeys", file);
            if (!File.Exists(path))
                return null;
            RSACryptoServiceProvider key = new RSACryptoServiceProvider();
            key.FromXmlString(File.ReadAllText(path));
            return key;
        }

        public static string Cert(RSACryptoServiceProvider key)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(key.ToXmlString(false)));
        }

        public static string Sign(RSACryptoServiceProvider key, string text)
        {
            return Convert.ToBase64String(key.SignData(Encoding.UTF8.GetBytes(text), "SHA1"));
        }
    }
}
