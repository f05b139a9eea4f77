namespace IRIS.ModelView
{
    public class ResUpdateSoftware
    {
        public bool IsErr = false;
        public DeviceUpdateSoftware deviceUpdateSoftware;

        // Код завершения обновления
        public int CodeErrStm = 0;
        public int CodeErrEsp = 0;

        // Код завершения обновления для esp32
        public int CodeErrEsp32 = 0;
        public int CodeErrEthEsp32 = 0;

        // Код завершения обновления для GigaDevice
        public int CodeErrGD = 0;


        public bool IsErrGd = false;
        public bool IsErrEsp32 = false;
        public bool IsErrEthEsp32 = false;
        public bool IsErrEsp = false;
        public bool IsErrStm = false;

        public int[] ResultCode = { 0, 0, 0, 0, 0};
        public bool[]    IsError = { false, false, false, false, false};
    
        /// <summary>
        /// The display module and main module codes overlap in value: 1 means success for the
        /// display module and "started" for the main module. The negative codes are shared.
        /// </summary>
        public enum UpdateResult
        {
            UR_UPD_GD_SUCESS = 1,
            UR_UPD_GD_ERROR_NO_BOOTLOADER = 32,
            UR_UPD_GD_ERROR_CANT_READ_CHIP_IP_FROM_BOOTLOADER = 52,

          
            UR_UPD_AIAO_STARTED = 1,														// копируем в ОЗУ
            UR_UPD_AIAO_OK = 2,																// все в порядке

            UR_UPD_AIAO_NO_BL_ERROR = 3,														// нет загрузчика
            UR_UPD_AIAO_NO_FW_ERROR = 4,														// нет файла прошивки (BIN)
            UR_UPD_AIAO_FILE_ERROR = 5,														// ошибка в файле - нет тега, версии или не совместимость

            UR_UPD_AIAO_FILE_OP_ERROR = 6, 													// ошибка открытия файла	

            UR_THREAD_STOP = -4, 															// нажата отмена в интерфейсе
            UR_CANT_OPEN = -5, 																// ошибка открытия удаленного файла
            UR_CANT_WRITE = -6, 																// ошибка записи в файл
            UR_NO_RESPOND = -7,																// нет ответа от ПО
            UR_EXCEPTION = -8																// несущестующий файл
        }
    }
}
