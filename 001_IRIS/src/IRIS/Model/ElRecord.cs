using System;

namespace IRIS.Model
{
    /// <summary>
    /// One record of the device event log; which payload fields are filled depends on eType.
    /// </summary>
    public class ElRecord
    {
        /// <summary>
        /// Необходимо вести интерфейсы
        /// </summary>
        public enum EventInterface
        {
            EL_IFC_BT       = 0,
            EL_IFC_RS485    = 1,
            EL_IFC_RS485_2  = 2,
        };

        /// <summary>
        /// Numbering starts at 1; EL_TYPE_COUNT is a count, not a real event type.
        /// </summary>
        public enum EventType
        {
            /**
             * Внтуреннее событие, сообщающее об обрыве журнала,
             * может быть вызван разрывом организованного непрерывного журнала
             */
            EL_TYPE_SKIP_EVENTS = 1,
            
            /**
             * Отключения
             * ОотключениеMCU
             */
            EL_TYPE_POWER_OFF,
            /**
             * Включение 
             */
            EL_TYPE_POWER_ON,
            /**
             * Установка уровня доступа
             */
            EL_TYPE_SET_ACL,
            /**
             * Установка системного времени
             */
            EL_TYPE_SET_TIME,
            /**
             * Изменениефизического уровня входов
             */
            EL_TYPE_SET_DI,
            /**
             * Изменение физического уровня выходов 
             */
            EL_TYPE_SET_DO,
            /**
             * Изменение устайки
             */
            EL_TYPE_CHANGE_UST,
            /**
             * Количество типов событий
             */
            EL_TYPE_COUNT,
        };
        //Откуда взято время отдельный enum
        public enum EventTimeSource
        {
            /* Время неизвестно, взято произвольное, стандартное время */
            EL_TIME_SOURCE_DEFAULT      = 0,
            /* Время восстановлено из backup-файла */
            EL_TIME_SOURCE_BOOT_FILE    = 1,
            /* Время восстановлено из RTC */
            EL_TIME_SOURCE_BOOT_RTC     = 2,
            /* Время установлено по modbus-порту RS485 */
            EL_TIME_SOURCE_MODBUS_RS485 = 3,
            /* Время установлено по каналу BT */
            EL_TIME_SOURCE_MODBUS_BT    = 4,
            /* Время установлено от рюкзака */
            EL_TIME_SOURCE_MODBUS_BACKPACK = 5,
            /* Время установлено по идикационному проколоу 101 */
            EL_TIME_SOURCE_101            = 6,
            /* Время установлено по идикационному проколоу 104 */
            EL_TIME_SOURCE_104            = 7,
            /* Время установлено по интернет - SNTP */
            EL_TIME_SOURCE_SNTP           = 8,
            /// <summary>
            /// Values 9 and 10 follow SNTP as separate sources for the two Ethernet ports;
            /// EL_TIME_SOURCE_COUNT is therefore 11.
            /// </summary>
            EL_TIME_SOURCE_ETH1_SNTP      = 9,
            EL_TIME_SOURCE_ETH2_SNTP      = 10,

            /* Количество типов источников событий */
            EL_TIME_SOURCE_COUNT,
        };

        public uint         recordNum;
        public DateTime     datetime;
        //Интерфейс
        public EventInterface   eIfc;
        //Тип события
        public EventType        eType;
        //Установленное значение времени
        public DateTime         newDatetime;
        public EventTimeSource  timeSource;

        /// <summary>
        /// Fixed 16-byte payload; vals32 holds 4 ints, the same 16 bytes seen as 32-bit values.
        /// </summary>
        public byte[]      data = new byte[16];
        public int[]        vals32 = new int[4];

        public uint         acl;
        public byte         idx;
        public byte         val;
        public ElRecord()
        {
            
        }
    }
}
