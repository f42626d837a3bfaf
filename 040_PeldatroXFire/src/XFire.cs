/*
 * Reads a key file of RSA-encrypted blocks, decrypts it with an embedded private key, and treats
 * the UTF-8 text as space-separated pairs of camera ID and MAC address. TestCam copies the cameras
 * whose ID and MAC both match a pair, and GetCamNum counts the pairs; callers use the shared
 * instance because the constructor is private. A missing file raises KeyFileNotFoundException, and
 * any failure while reading or decoding raises GetAvailableCameraListException. GetMaxCam stands
 * apart and maps a fixed set of key strings to camera counts.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using Peldatro.Camera;

namespace Peldatro.XFire
{
    public class XFire
    {
        /// <summary>
        /// Resolved once from the assembly's folder; as a public static field it can be reassigned
        /// before use.
        /// </summary>
        public static string KeyFile = Path.Combine(Path.GetDirectoryName(typeof(XFire).Assembly.Location), "Peldatro.key");

        private bool _showKeyErrorMessage = true;

        private XFire()
        {
        }

        private string privateKey = @"<RSAKeyValue>RSA_PRIVATE_KEY_PLACEHOLDER</RSAKeyValue>";
        public static XFire instance=new XFire();

        public void TestCam(List<IAMCamera> camList, List<IAMCamera> rightCam)
        {
            string[] cams = GetAvalCam(KeyFile);
            
            if (cams == null)
            {
                return;
            }

            // Steps by two because tokens come as ID, MAC pairs; an odd token count makes
            // cams[num2 + 1] run past the end.
            for (int num2 = 0; num2 < cams.Length; num2 += 2)
            {
                // A camera matching several pairs is added once per pair.
                foreach (IAMCamera cam in camList)
                {
                    string macAddr = VideoSource.ToolsClass.MacAddressToString(cam.MacAddress);
                    if ((cam.CamID).ToString() == cams[num2] && macAddr == cams[num2 + 1])
                    {
                        rightCam.Add(cam);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the count for a listed key string and 0 for any other, including null.
        /// </summary>
        public int GetMaxCam(string key)
        {
            switch (key)
            {
                case "B131F9C9-443C-4f1c-B6EE-48E4DCA29C46":
                    return 1;
                case "8579C93F-DAB0-44d2-BE3A-0455A4FDA13E":
                    return 2;
                case "01337252-08FB-4003-BB8D-FDDAFECEEC08":
                    return 4;
                case "C1EE9433-7360-40e0-88C7-90EC0333A2DA":
                    return 6;
                case "7CF24DB9-11D1-46c4-87CD-C7585423A500":
                    return 9;
                case "60EB8DAB-D634-439e-8729-BFF811566300":
                    return 10;
                case "A2BE4F56-FA98-4e20-A041-7A382DEA1B29":
                    return 16;
                case "9A055721-9A4A-49c5-BEE9-9ABF75B0A77F":
                    return 24;
                case "0FE904C3-450C-4048-8B58-B00FF4E0516F":
                    return 32;
                case "A7BEDE15-3B3D-4dec-A46A-91628C9D821F":
                    return 64;
            }
            return 0;
        }

        private string[] GetAvalCam(string fName)
        {
            if (!File.Exists(fName))
            {
                // Thrown before the try block, so it reaches the caller unwrapped.
                throw new KeyFileNotFoundException();
            }

            int keySize = 1024;
            // A 1024-bit key works on 128-byte blocks, so the file is read and decrypted one block
            // at a time; false selects PKCS#1 v1.5 padding rather than OAEP.
            int chunkSize = keySize / 8;

            RSACryptoServiceProvider m_cManager = new RSACryptoServiceProvider(keySize);
            m_cManager.FromXmlString(privateKey);
            byte[] bytes = new byte[chunkSize];
            FileStream fs = null;
            MemoryStream outms = null;
            try
            {
                fs = new FileStream(fName, FileMode.Open);
                outms = new MemoryStream();
                while (fs.Read(bytes, 0, bytes.Length) != 0)
                {
                    byte[] result = m_cManager.Decrypt(bytes, false);
                    outms.Write(result, 0, result.Length);
                }
                // GetBuffer in ParseMS returns the whole internal buffer, so capacity is cut to
                // the written length to keep unused trailing bytes out of the decoded text.
                outms.Capacity = (int)outms.Length;

                return ParseMS(outms);
            }
            catch (Exception ex)
            {
                // Wraps every failure here, including decryption and parsing errors.
                throw new GetAvailableCameraListException(ex);
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
                if (outms != null)
                {
                    outms.Close();
                }
            }  
        }

        private string[] ParseMS(MemoryStream ms)
        {
            if (ms == null)
            {
                return null;
            }

            byte[] content = ms.GetBuffer();
            Encoding encode = Encoding.UTF8;
            string str = encode.GetString(content);

            // Splits on single spaces, so doubled spaces yield empty tokens that shift the
            // pairing.
            return str.Split(' ');
        }

        public int GetCamNum()
        {
            _showKeyErrorMessage = false;
            string[] cams = GetAvalCam(KeyFile);
            _showKeyErrorMessage = true;
            if (cams == null)
            {
                return 0;
            }
            // Six tokens, for example, give three cameras.
            return cams.Length / 2;
        }

    }
}
