/*
 * Exports an oscillogram stored on the device's microSD card to COMTRADE: it opens the file info
 * through the memory map, downloads the bytes, parses them as a classic Iris oscillogram and
 * writes .cfg and .dat files.
 */
using Modbus.MemoryMap;
using TortaNex;
using Modbus.ModbusClientNS;

namespace IRIS.ModelView
{
    public static class IrisCommand
    {
        public static void SetOscill(string pathFile, string pathFolder, uint idx)
        {
            MemoryMapDevice.FileInfomations fileInf = Global.modbusClient.GetMemMap((DeviceId.UNKNOWN)).OpenFileInf((byte)FileTypesOnFlash.FILE_TYPE_ON_MICROSD, pathFile);

            TortaNex.IvaOscill osill = new TortaNex.IvaOscill();
            // Returns without writing anything when the file info is missing or the file is empty.
            if (fileInf is null || fileInf.sizeFile == 0)
                return;
            byte[] file = Global.modbusClient.GetMemMap((DeviceId.UNKNOWN)).GetFile(fileInf);
            osill.Parse(file, TortaNex.DevicesIris.IrisClassic);
            string pathComtrade = pathFolder + "\\osc." + idx.ToString();
            TortaNex.OscillogramToComtradeConverter.CreateComtradeFiles(osill, pathComtrade + ".cfg", pathComtrade + ".dat");
        }
        public static void SetOscill(uint idx, string pathFolder)
        {
            // File numbers are one-based and four digits, so idx 0 reads /OSC/0001.cff and writes
            // osc.0.cfg and osc.0.dat.
            string pathFile = "/OSC/" + (idx + 1).ToString("0000") + ".cff";
            SetOscill(pathFile, pathFolder, idx);
        }
    }
}
