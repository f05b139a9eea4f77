using System.IO;

namespace IRISResourcesLibrary.Resources
{
    /// <summary>
    /// Files the program ships inside itself (Resources/Files, embedded under their names): the
    /// default settings of the offline pages, in the settings-file format the pages save and load,
    /// and the IEC 61850 ICD file of each device that the communication tabs save.
    /// </summary>
    public static class Resource1
    {
        public static byte[] default_cfg_iris120 => Get("default_cfg_iris120.xml");
        public static byte[] default_cfg_irisdin => Get("default_cfg_irisdin.xml");
        public static byte[] default_cfg_isopt => Get("default_cfg_isopt.xml");
        public static byte[] Iris120 => Get("Iris120.icd");
        public static byte[] IrisDin => Get("IrisDin.icd");
        public static byte[] IrisDin_2ETH => Get("IrisDin_2ETH.icd");
        public static byte[] IrisSopt => Get("IrisSopt.icd");
        public static byte[] IrisO => Get("IrisO.icd");

        private static byte[] Get(string name)
        {
            using (Stream s = typeof(Resource1).Assembly.GetManifestResourceStream("IRISResourcesLibrary." + name))
            using (var ms = new MemoryStream())
            {
                s.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
