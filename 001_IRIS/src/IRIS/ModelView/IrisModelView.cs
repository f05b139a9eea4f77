/*
 * Drives the device screens from one view model: a background loop polls the device state and
 * clock over Modbus and then refreshes only the child model picked by ActiveModel. It counts
 * consecutive failures and, at countTryUpdate, asks eventsSoptMb whether to reset the serial
 * transport or also reconnect. InitValueUst reads the whole settings word array once, or builds a
 * fixed one offline, spreads its words into the child models by fixed index, and then links each
 * setting to this instance. While it reads, it pauses the loop through IsPauseThreadUpdate, and
 * IsOffline keeps the loop from sending device requests. The same word array can be written to an
 * XML settings file and read back.
 */
using IRIS.Model;
using Microsoft.Win32;
using Modbus.MemoryMap;
using MemoryMapDevice = Modbus.MemoryMap.MemoryMapDevice;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;

using System.Windows.Threading;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.Remoting.Messaging;
using System.Windows.Documents.DocumentStructures;
using System.Runtime.CompilerServices;
using System.Security.Policy;
using System.Windows.Interop;
using System.Windows.Forms;
using System.Windows.Media.TextFormatting;
using Ionic.Zip;
using System.Windows.Media.Media3D;
using Modbus.ModbusClientNS;

using OxyPlot;
using OxyPlot.Wpf;
using IrisTransport;

namespace IRIS.ModelView
{
	/// <summary>
	/// The stop and pause flags, the notification methods and the overridden members used here are
	/// not declared in this class, so they come from BaseIrisModelView.
	/// </summary>
	public class IrisModelView : BaseIrisModelView
	{

		public delegate bool dEvent();
		public delegate SostMessage dEventMessage();
		public delegate bool dEvent1(bool param);
		public delegate bool dEvent2(bool param, int[] ust);
		/// <summary>
		/// Chooses the branch of the poll loop. Values 2, 4, 5 and 7 each refresh one child model,
		/// and any other value runs only the firmware check. The loop reads it once per pass, so a
		/// change takes effect on the next pass.
		/// </summary>
		public int ActiveModel;
		/// <summary>
		/// Number of consecutive failed passes that starts the eventsSoptMb handling in the poll
		/// loop. With the default 3, three failed passes in a row start it. After any successful
		/// pass, a value above 3 is cut back to 3.
		/// </summary>
		public int countTryUpdate = 3;
		public bool Is120Model = false;
		/// <summary>
		/// Called on the poll thread when countErr reaches countTryUpdate. An SM_Repeat answer
		/// resets the serial transport and reconnects, and any other answer only resets the
		/// transport. It must be assigned before that point, because a null handler throws inside
		/// the loop, where the exception is only counted as another failure.
		/// </summary>
		public dEventMessage eventsSoptMb;
		/// <summary>
		/// Invoked by startAuthorization, which returns false without calling it when it is null.
		/// </summary>
		public dEvent  EventAuthorization;




		#region поля
		private PoDoCheckedModel UserView1_FirstElement;
		private PoDoCheckedModel UserView2_SeconCheckedElement;
		private PoDoCheckedModel UserView3_ThirdCheckedElement;
		private bool isNotLockTabItem_ = true;
		private bool IsHaveResetTech_ = true;
		private bool IsHaveVer937_ = true;
		/// <summary>
		/// Backing fields for the child model properties below. Each starts as its own instance, so
		/// M4 and M4_Viewed, and M5 and M5_viewed, stay separate objects until a setter replaces
		/// one.
		/// </summary>
		private M1_Data m1_ = new M1_Data();
		private M2ModelView m2_ = new M2ModelView();
		private M3_SettingsModelView m3_ = new M3_SettingsModelView();
		private M4_DiDoModelView m4_ = new M4_DiDoModelView();
		private M4_DiDoModelView m4_viewed_ = new M4_DiDoModelView();

		

		private M5_OscillModelView m5_ = new M5_OscillModelView();
		private M5_OscillModelView m5_viewed_ = new M5_OscillModelView();


		private M7_CalibrModelView m7_ = new M7_CalibrModelView();
		private M6_CommunModelView m6_ = new M6_CommunModelView();
		private M8_ServicesData m8_ = new M8_ServicesData();
		private M_UpdateModelView mUpdate_ = new M_UpdateModelView();

		
		

		/// <summary>
		/// Set by StartUpdateThread and aborted by CloseThreadUpdate. Each start replaces the
		/// reference with a new thread.
		/// </summary>
		private Thread UpdateDataThread_;
		private bool IsOffline_;

		private bool isErrMessage_; //сообизение об ошибке
		private bool isWriteUst_ = false;
		private bool isWriteSystemUst_ = false;
		private bool isViewRs485_ = false;
		private bool isViewOscill_ = false;
		private bool isWriteCalibr_ = false;
		private bool isServiceMode_ = false;
		private bool isViewDiDo_ = false;
		private Visual shadowVisual_;
		/// <summary>
		/// Consumed by the case 4 branch of the poll loop. When it is true, the loop clears it and
		/// calls M4.UpdateSettings once before M4.UpdateData.
		/// </summary>
		public bool IsNewActiveModel{get; internal set;}

		/// <summary>
		/// Computed on each read from M5.ListChannels, M5.OscD and M3.FreqSetting as a sample count
		/// divided by a sample rate. The setter ignores its value and only raises the change
		/// notification, which is how NotifierRes refreshes bindings.
		/// </summary>
		public double DurationOscill
		{
			get
			{
				int num = 0;
				double num1 = 1;

				// ListChannels 7 or 56 gives 3, and every other value gives 6. The divisor below
				// uses num + 2.
				switch (M5.ListChannels.Value)
				{
					case 7: num = 3; break;
					case 56: num = 3; break;
					default: num = 6; break;
				}

				// OscD 0 to 3 gives a multiplier of 1, 2, 0.5 or 0.25. Any other value keeps the
				// initial 1, so the rate below is never zero.
				switch (M5.OscD.Value)
				{
					case 0: num1 = 1; break;
					case 1: num1 = 2; break;
					case 2: num1 = 0.5; break;
					case 3: num1 = 0.25; break;

				}

				// FreqSetting 0 gives a base of 1000, and any other value gives 1200. Example:
				// OscD 3 with FreqSetting 1 gives 0.25 * 1200 = 300.
				int rate = (int)(num1 * (M3.FreqSetting.Value == 0 ? 1000 : 1200));
				// Integer division fixes the sample count. Example: ListChannels 7 gives 65024 /
				// ((3 + 2) * 2) = 6502, and with rate 1000 the result is 6.502. The default branch
				// gives 65024 / 16 = 4064, and with rate 500 that is 8.128.
				int length = 65024 / ((num + 1 + 1) * 2);

				return ((double)length / (double)rate);
			}
			set
			{
				

				NotifyPropertyChangedNew("DurationOscill");

			}

		}
		#endregion

		#region конструкторы

		/// <summary>
		/// Gives M4, M5 and MUpdate a reference back to this instance. The viewed copies get none
		/// here, and a child replaced later through its setter does not get this call.
		/// </summary>
		public IrisModelView(bool isIris120 = false) : base()
		{

			M4.SetParent(this);

			M5.SetParent(this);

			MUpdate.SetParent(this);



		}

		/// <summary>
		/// Clears the stop flag before starting, so a loop ended by CloseThreadUpdate can be
		/// started again. The thread is STA and background, so it does not keep the process alive
		/// once the foreground threads end. Each call creates and starts a new thread and keeps
		/// only the latest in the field.
		/// </summary>
		public void StartUpdateThread()
		{
			IsStopThreadUpdate = false;
			UpdateDataThread_ = new Thread(UpdateCurrentModel); ;

			UpdateDataThread_.SetApartmentState(ApartmentState.STA);
			UpdateDataThread_.IsBackground = true;
			UpdateDataThread_.Start();
		}

		#endregion


		~IrisModelView()
		{
			CloseThreadUpdate();
		}

		/// <summary>
		/// Sets the stop flag, which the loop checks at the top of each pass, then aborts the
		/// thread so that one sitting in a sleep ends at once. If no thread was ever started, the
		/// null-conditional skips the abort.
		/// </summary>
		public void CloseThreadUpdate()
		{

			IsStopThreadUpdate = true;

			UpdateDataThread_?.Abort();
		}

		/// <summary>
		/// Clears only M5; the other child models keep their state.
		/// </summary>
		public void ResetAllModelView()
		{
			M5.Clear();

		}
		/// <summary>
		/// Poll loop. Each pass reads the device state and clock, then updates only the screen
		/// picked by ActiveModel. Any exception is caught, counted as a failed poll and followed
		/// by a 1 s wait, and the loop goes on, so only the stop flag or an abort ends it.
		/// </summary>
		private void UpdateCurrentModel()
		{
			// countErr counts consecutive failed passes and is compared with countTryUpdate below.
			// Passes that take the paused branch leave it unchanged.
			int countErr = 0;
			bool isErrM = false;

			while (true)
			{
				if (IsStopThreadUpdate)
				{
					return;
				}
				try
				{
					bool ret = true;
					// While offline, outside the Iris window or paused by either flag, the loop
					// sends no device request. With IsWorkThreadIrisClassic set, the shown clock
					// is advanced from the PC time three times at 1 s spacing. Otherwise the loop
					// goes straight back to the stop check.
					if (IsOffline || !Global.IsIrisWindow || IsPauseThreadUpdate || IsPauseThreadUpdate1)
					{
						if (Global.IsWorkThreadIrisClassic)
						{
							Global.SetTimeIris(DateTime.Now);
							Thread.Sleep(1000);
							Global.SetTimeIris(DateTime.Now);
							Thread.Sleep(1000);
							Global.SetTimeIris(DateTime.Now);
							Thread.Sleep(1000);
						}



						continue;
					}
					// A null state sets ret to false, but every branch of the switch below assigns
					// ret again, so the outcome of the pass comes from that branch.
					Modbus.MemoryMap.MMBaseDevice.DevState dSt = Global.modbusClient.GetMemMap().GetDevState();

					Thread.Sleep(10);

					if (dSt != null)
					{
						// Access level 0 clears IsWriteUst, and level 0 or 1 clears IsWriteCalibr,
						// so both write flags follow the access level read on each pass.
						if (dSt.AccessLevel == 0)
						{
							if (IsWriteUst)
							{
								IsWriteUst = false;
							}
						}
						if (dSt.AccessLevel <= 1)
						{
							if (IsWriteCalibr)
							{
								IsWriteCalibr = false;
							}
						}
						// The access level and the self-diagnostic word are copied into Global on
						// every pass that gets a state.
						Global.UD = dSt.AccessLevel;
						Global.UpdateDiagInfo(26, dSt.SelfDiagWord);
					}
					else
					{
						ret = false;
					}

					// The device clock is read on every active pass, whichever screen is selected.
					DateTime dt = Global.modbusClient.GetMemMap().GetDateTime();
					Global.SetTimeIris(dt);

					Thread.Sleep(10);

					// Pacing per branch: 1 s after case 2 and the default, 1.5 s after cases 4 and
					// 5, and none after case 7. There the pace comes only from MUpdate.UpdateData
					// and the two 10 ms sleeps.
					switch (ActiveModel)
					{
						case 2:
							{
								// M2.UpdateData receives m3_ boxed as an object and passed by
								// reference.
								object data = m3_;
								ret = M2.UpdateData(ref data);
								Thread.Sleep(1000);

							}
							break;
						case 4:
							{

								if(IsNewActiveModel)
								{
									IsNewActiveModel = false;
									M4.UpdateSettings();
								}
								ret = M4.UpdateData();
								Thread.Sleep(1500);

							}
							break;

						case 5:
							{
								// The oscillogram update gets the name held in M6 and the device
								// serial number as text.
								ret = M5.Update(M6.BlName, DeviceData.SerialNum.ToString());
								Thread.Sleep(1500);
								

							}
							break;
						case 7:
							{

								ret = MUpdate.UpdateData();
							}
							break;
						default:
							{
								ret = Global.modbusClient.GetMemMap().checkIsFirmware();
								Thread.Sleep(1000);
							}
							break;
					}

					// A successful pass clears both the failure count and the error mark.
					if (!ret)
					{
						countErr++;
					}
					else
					{
						countErr = 0;
						isErrM = false;
						if (countTryUpdate > 3) countTryUpdate = 3;
					}

					// Example with countTryUpdate 3: three failed passes in a row bring countErr
					// to 3 and call eventsSoptMb. SM_Repeat resets the serial transport,
					// reconnects and sets countErr to 0. Any other answer resets the transport but
					// leaves countErr at 3 or more, so the next failed pass asks again.
					if (countErr >= countTryUpdate) //количество неудачных попыток подряд
					{

						isErrM = true;

						if (eventsSoptMb() != SostMessage.SM_Repeat)
						{
							Global.modbusClient.GetMemMap().modbusTransport.ResetSerial();
						}
						else
						{
							if (isErrM)
								Global.modbusClient.GetMemMap().modbusTransport.ResetSerial();

							ReconectDevice();
							countErr = 0;
						}
					}

				}
				catch
				{
					// A failure counted here is tested against countTryUpdate only on the next
					// pass that reaches the threshold check, because the exception skips that
					// check in this pass.
					countErr++;
					Thread.Sleep(1000);
				}
			}
		}

		public override bool startAuthorization()
		{
			if (EventAuthorization == null) return false;
			return EventAuthorization();
		}

		/// <summary>
		/// Raises the change notification for DurationOscill, whose value depends on settings held
		/// in M3 and M5.
		/// </summary>
		public override void NotifierRes()
		{
			NotifyPropertyChangedNew("DurationOscill");
		}

		/// <summary>
		/// Set by InitValueUst. While it is true, the poll loop sends no device requests.
		/// </summary>
		public bool IsOffline
		{
			set
			{
				IsOffline_ = value;
				NotifyPropertyChangedNew("IsOffline");
			}
			get
			{
				return IsOffline_;
			}
		}
		public bool IsErrMessage
		{
			set
			{
				isErrMessage_ = value;
				NotifyPropertyChangedNew("IsErrMessage");
			}
			get
			{
				return isErrMessage_;
			}
		}
		public bool IsNotLockTabItem
		{
			set
			{
				isNotLockTabItem_ = value;
				NotifyPropertyChangedNew("IsNotLockTabItem");
			}
			get
			{
				return isNotLockTabItem_;
			}
		}
		public bool IsHaveResetTech
		{
			set
			{
				IsHaveResetTech_ = value;
				NotifyPropertyChangedNew("IsHaveResetTech");
			}
			get
			{
				return IsHaveResetTech_;
			}
		}
		public bool IsHaveVer937
		{
			set
			{
				IsHaveVer937_ = value;
				NotifyPropertyChangedNew("IsHaveVer937");
			}
			get
			{
				return IsHaveVer937_;
			}
		}
		/// <summary>
		/// The poll loop clears it whenever the device access level is 0.
		/// </summary>
		public bool IsWriteUst
		{
			set
			{
				isWriteUst_ = value;
				NotifyPropertyChangedNew("IsWriteUst");
			}
			get
			{
				return isWriteUst_;
			}
		}
		public bool IsWriteSystemUst
		{
			set
			{
				isWriteSystemUst_ = value;
				NotifyPropertyChangedNew("IsWriteSystemUst");
			}
			get
			{
				return isWriteSystemUst_;
			}
		}
		/// <summary>
		/// InitValueUst reads this for Rs485Count before setting it again from the settings. The
		/// count therefore uses the value left from the previous call, or true in offline mode.
		/// </summary>
		public bool IsViewRs485
		{
			set
			{
				isViewRs485_ = value;
				NotifyPropertyChangedNew("IsViewRs485");
			}
			get
			{
				return isViewRs485_;
			}
		}
		public bool IsViewOscill
		{
			set
			{
				isViewOscill_ = value;
				NotifyPropertyChangedNew("IsViewOscill");
			}
			get
			{
				return isViewOscill_;
			}
		}
		/// <summary>
		/// The poll loop clears it at access level 0 or 1. InitValueUst reads calibration data from
		/// the device only while it is true.
		/// </summary>
		public bool IsWriteCalibr
		{
			set
			{
				isWriteCalibr_ = value;
				NotifyPropertyChangedNew("IsWriteCalibr");
			}
			get
			{
				return isWriteCalibr_;
			}
		}
		public bool IsServiceMode
		{
			set
			{
				isServiceMode_ = value;
				NotifyPropertyChangedNew("IsServiceMode");
			}
			get
			{
				return isServiceMode_;
			}
		}
		public bool IsViewDiDo
		{
			set
			{
				isViewDiDo_ = value;
				NotifyPropertyChangedNew("IsViewDiDo");
			}
			get
			{
				return isViewDiDo_;
			}
		}
		public Visual ShadowVisual
		{
			set { shadowVisual_ = value; NotifyPropertyChanged("ShadowVisual"); }
			get { return shadowVisual_; }
		}
		/// <summary>
		/// Each child setter replaces the instance and raises a notification with the property
		/// name. Links made by InitValueUst through SetMvCommon apply only to the instances present
		/// when it ran.
		/// </summary>
		public M1_Data M1
		{
			set { m1_ = value; NotifyPropertyChanged("M1"); }
			get { return m1_; }
		}
		/// <summary>
		/// Модель окна мгновенные значения
		/// </summary>
		public M2ModelView M2
		{
			set { m2_ = value; NotifyPropertyChanged("M2"); }
			get { return m2_; }
		}
		public M3_SettingsModelView M3
		{
			set { m3_ = value; NotifyPropertyChanged("M3"); }
			get { return m3_; }
		}
		public M4_DiDoModelView M4
		{
			set { m4_ = value; NotifyPropertyChanged("M4"); }
			get { return m4_; }
		}
		public M4_DiDoModelView M4_Viewed
		{
			set { m4_viewed_ = value; NotifyPropertyChanged("M4_Viewed"); }
			get { return m4_viewed_; }
		}
		public M5_OscillModelView M5
		{
			set { m5_ = value; NotifyPropertyChanged("M5"); }
			get { return m5_; }
		}
		public M5_OscillModelView M5_viewed
		{
			set { m5_viewed_ = value; NotifyPropertyChanged("M5_viewed"); }
			get { return m5_viewed_; }
		}
		public M6_CommunModelView M6
		{
			set { m6_ = value; NotifyPropertyChanged("M6"); }
			get { return m6_; }
		}
		public M7_CalibrModelView M7
		{
			set { m7_ = value; NotifyPropertyChanged("M7"); }
			get { return m7_; }
		}
		public M8_ServicesData M8
		{
			set { m8_ = value; NotifyPropertyChanged("M8"); }
			get { return m8_; }
		}
		public M_UpdateModelView MUpdate
		{
			set { mUpdate_ = value; NotifyPropertyChangedNew("MUpdate"); }
			get { return mUpdate_; }
		}




		#region Иннициализация обмена данных
		/// <summary>
		/// Иннициализация обмена данных
		/// </summary>
		public bool InitValueUst(bool isOffline = false)
		{
			// Cleared at the start and set to true only on the successful path at the end, so an
			// early return on a failed read leaves it false.
			Global.IsInitDevice = false;

			IsOffline = isOffline;
			

			Int32[] ust = null;

			// Offline mode sends nothing to the device. Fixed device info is passed to M1 with the
			// second argument true. The 171-word settings array is filled with 1, except words 153
			// and 155, which are 0.
			if (isOffline)
			{

				

				IsViewOscill = true;
				IsViewRs485 = true;
				IsViewDiDo = true;
			

				ParamInfo pi = new ParamInfo();

				pi.dInCount = 1;
				pi.dOutCount = 1;
				pi.size = 96;
				pi.power = 220;
				pi.U2nom = 1;
				pi.I2nom = 1;
				pi.Rs485Count = IsViewRs485 ? 1 : 0;

				M1.SetInfoDevice(pi, true);


				// 171 words cover the highest fixed index read below, which is 169. DopSettings
				// entries index the array by their own Id, so each such Id must stay below the
				// array length.
				ust = new int[171];

				for (int i = 0; i < ust.Length; i++)
				{
					ust[i] = 1;
				}

				ust[155] = 0;
				ust[153] = 0;

			}
			else
			{
				// Pauses the poll loop so its bus traffic does not interleave with the settings
				// read. It is released at the end of this method or on a failed read.
				IsPauseThreadUpdate = true;

				// The IsNewVer105 flag picks which read builds the array. Both paths feed the same
				// fixed indices below.
				ust = Global.IsNewVer105 ? Global.modbusClient.GetMemMap().GetSettingsNew1064() : Global.modbusClient.GetMemMap().GetSettings();

				// On a null read it resumes the loop and returns false.
				if (ust == null) { IsPauseThreadUpdate = false; return false; }


				ParamInfo pi = new ParamInfo();

				// Online, the device info comes from the settings words themselves, and the same
				// words fill M8 further down.
				pi.dInCount = ust[129];
				pi.dOutCount = ust[130];
				pi.size = ust[127];
				pi.power = ust[128];
				pi.U2nom = ust[17];
				pi.I2nom = ust[20];
				pi.Rs485Count = IsViewRs485 ? 1 : 0;

				M1.SetInfoDevice(pi);
			}

			// These overwrite the flags set in the offline branch. With the offline array all
			// three come out true, because words 0, 2, 129 and 130 are 1.
			IsViewOscill = ust[2] > 0 ? true : false;
			IsViewRs485 = ust[0] > 0 ? true : false;
			IsViewDiDo = ust[129] > 0 || ust[130] > 0 ? true : false;


			//---------------установка параметров-----------------------

			M3.U1n.Value = ust[16];
			// Each field takes one word by fixed index. M3.NotifierRes runs only after all of them
			// are set.
			M3.U2n.Value = ust[17];
			M3.U2nDop.Value = ust[18];
			M3.I1n.Value = ust[19];
			M3.I2n.Value = ust[20];
			M3.UnRes = M3.UnRes;
			M3.InRes = M3.InRes;

			M3.ModeView.Value = ust[22];

			M3.ColorDiods.Value = ust[45];

			M3.Dsp.Value = ust[38];
			M3.PeriodAver.Value = ust[43];
			M3.AvtoDel.Value = ust[27];
			M3.MulM.Value = ust[25];
			M3.MulK.Value = ust[26];
			M3.PosSep.Value = ust[23];
			M3.Bright.Value = ust[42];
			M3.PerUpdate.Value = ust[40];
			M3.Hyst.Value = ust[41];
			M3.ZeroZone.Value = ust[39];
			M3.ColorMode.Value = ust[44];
			M3.ColorI1.Value = ust[46];
			M3.ColorI2.Value = ust[47];
			M3.ColorI3.Value = ust[48];
			M3.GranI1.Value = ust[54];
			M3.GranI2.Value = ust[55];
			M3.ColorU1.Value = ust[49];
			M3.ColorU2.Value = ust[50];
			M3.ColorU3.Value = ust[51];
			M3.ColorU4.Value = ust[52];
			M3.ColorU5.Value = ust[53];
			M3.GranU1.Value = ust[56];
			M3.GranU2.Value = ust[57];
			M3.GranU3.Value = ust[58];
			M3.GranU4.Value = ust[59];
			M3.FreqSetting.Value = ust[24];
			M3.Tt.Value = ust[14];
			M3.Tn.Value = ust[13];
			M3.MaskIInv.Value = ust[126];
			M3.Time2.Value = ust[4];
			M3.NotifierRes();
			//---diods------

			M4.DiLogic.Value = ust[70];
			M4.DoLog.Value = ust[60];
			M4.DoTtype.Value = ust[61];
			M4.DoRType.Value = ust[62];
			M4.DoInv.Value = ust[63];
			M4.DoTTime.Value = ust[64];
			M4.DoRTime.Value = ust[65];
			// DoUpr is loaded, and later linked, only when IsNewVer105 is set, in offline mode
			// too.
			if(Global.IsNewVer105)
                M4.DoUpr.Value = ust[155];

			for (int i = 0; i < M4.PoDo.Count(); i++)
			{
				// Each entry takes its threshold from a word chosen by its NumBitPo, and ids not
				// listed leave the entry unchanged. Only idF_K_out checks GranSignPo for null. It
				// and the demand ids also copy each extra setting from the word named by that
				// setting's Id.
				switch ((MemoryMapDevice.IdPo)M4.PoDo[i].NumBitPo)
				{
					case MemoryMapDevice.IdPo.idI:
						M4.PoDo[i].GranSignPo.Value = ust[71];
						break;
					case MemoryMapDevice.IdPo.idIa:
						M4.PoDo[i].GranSignPo.Value = ust[73];
						break;
					case MemoryMapDevice.IdPo.idIb:
						M4.PoDo[i].GranSignPo.Value = ust[72];
						break;
					case MemoryMapDevice.IdPo.idIc:
						M4.PoDo[i].GranSignPo.Value = ust[76];
						break;
					case MemoryMapDevice.IdPo.idIn:
						M4.PoDo[i].GranSignPo.Value = ust[77];
						break;
					case MemoryMapDevice.IdPo.idU:
						M4.PoDo[i].GranSignPo.Value = ust[81];
						break;
					case MemoryMapDevice.IdPo.idUa:
						M4.PoDo[i].GranSignPo.Value = ust[135];
						break;
					case MemoryMapDevice.IdPo.idUb:
						M4.PoDo[i].GranSignPo.Value = ust[137];
						break;
					case MemoryMapDevice.IdPo.idUc:
						M4.PoDo[i].GranSignPo.Value = ust[138];
						break;
					case MemoryMapDevice.IdPo.idUn:
						M4.PoDo[i].GranSignPo.Value = ust[139];
						break;
					case MemoryMapDevice.IdPo.idU0:
						M4.PoDo[i].GranSignPo.Value = ust[140];
						break;
					case MemoryMapDevice.IdPo.idF:
						M4.PoDo[i].GranSignPo.Value = ust[141];
						break;
					case MemoryMapDevice.IdPo.idU2:
						M4.PoDo[i].GranSignPo.Value = ust[142];
						break;
					case MemoryMapDevice.IdPo.idP3U:
						M4.PoDo[i].GranSignPo.Value = ust[143];
						break;


					case MemoryMapDevice.IdPo.idF_K_out:
						if (M4.PoDo[i].GranSignPo != null)
						{
							M4.PoDo[i].GranSignPo.Value = ust[145];
						}
						for (int j = 0; j < M4.PoDo[i].DopSettings.Count(); j++)
						{
							M4.PoDo[i].DopSettings[j].Value = ust[M4.PoDo[i].DopSettings[j].Id];
						}
						break;
					case MemoryMapDevice.IdPo.idK_dem8:
					case MemoryMapDevice.IdPo.idK_dem15:
					case MemoryMapDevice.IdPo.idK_dem30:
					case MemoryMapDevice.IdPo.idK_dem60:
						for (int j = 0; j < M4.PoDo[i].DopSettings.Count(); j++)
						{
							M4.PoDo[i].DopSettings[j].Value = ust[M4.PoDo[i].DopSettings[j].Id];
						}
						break;

				}
			}
			for (int i = 0; i < M4.PoDoPrimary.Count(); i++)
			{
				// Same word mapping as for PoDo, so an entry here and one in PoDo with the same id
				// get the same value.
				switch ((MemoryMapDevice.IdPo)M4.PoDoPrimary[i].NumBitPo)
				{
					case MemoryMapDevice.IdPo.idI:
						M4.PoDoPrimary[i].GranSignPo.Value = ust[71];
						break;
					case MemoryMapDevice.IdPo.idIa:
						M4.PoDoPrimary[i].GranSignPo.Value = ust[73];
						break;
					case MemoryMapDevice.IdPo.idIb:
						M4.PoDoPrimary[i].GranSignPo.Value = ust[72];
						break;
					case MemoryMapDevice.IdPo.idIc:
						M4.PoDoPrimary[i].GranSignPo.Value = ust[76];
						break;
					case MemoryMapDevice.IdPo.idIn:
						M4.PoDoPrimary[i].GranSignPo.Value = ust[77];
						break;
					case MemoryMapDevice.IdPo.idU:
						M4.PoDoPrimary[i].GranSignPo.Value = ust[81];
						break;
					case MemoryMapDevice.IdPo.idUa:
						M4.PoDoPrimary[i].GranSignPo.Value = ust[135];
						break;
					case MemoryMapDevice.IdPo.idUb:
						M4.PoDoPrimary[i].GranSignPo.Value = ust[137];
						break;
					case MemoryMapDevice.IdPo.idUc:
						M4.PoDoPrimary[i].GranSignPo.Value = ust[138];
						break;
					case MemoryMapDevice.IdPo.idUn:
						M4.PoDoPrimary[i].GranSignPo.Value = ust[139];
						break;
					case MemoryMapDevice.IdPo.idU0:
						M4.PoDoPrimary[i].GranSignPo.Value = ust[140];
						break;
					case MemoryMapDevice.IdPo.idF:
						M4.PoDoPrimary[i].GranSignPo.Value = ust[141];
						break;
					case MemoryMapDevice.IdPo.idU2:
						M4.PoDoPrimary[i].GranSignPo.Value = ust[142];
						break;
					case MemoryMapDevice.IdPo.idP3U:
						M4.PoDoPrimary[i].GranSignPo.Value = ust[143];
						break;



					case MemoryMapDevice.IdPo.idF_K_out:
						if (M4.PoDoPrimary[i].GranSignPo != null)
						{
							M4.PoDoPrimary[i].GranSignPo.Value = ust[145];
						}
						for (int j = 0; j < M4.PoDoPrimary[i].DopSettings.Count(); j++)
						{
							M4.PoDoPrimary[i].DopSettings[j].Value = ust[M4.PoDoPrimary[i].DopSettings[j].Id];
						}
						break;
					case MemoryMapDevice.IdPo.idK_dem8:
					case MemoryMapDevice.IdPo.idK_dem15:
					case MemoryMapDevice.IdPo.idK_dem30:
					case MemoryMapDevice.IdPo.idK_dem60:
						for (int j = 0; j < M4.PoDoPrimary[i].DopSettings.Count(); j++)
						{
							M4.PoDoPrimary[i].DopSettings[j].Value = ust[M4.PoDoPrimary[i].DopSettings[j].Id];
						}
						break;
				}
			}
			M4.PoFlagsDo.Value = ust[66];
			//---osc---
			for (int i = 0; i < M5.PoOsc.Count(); i++)
			{
				// The oscillogram lists read a different set of words from the output lists. The
				// exception is idF_K_out, which reads word 145 in both.
				switch ((MemoryMapDevice.IdPo)M5.PoOsc[i].NumBitPo)
				{
					case MemoryMapDevice.IdPo.idI:
						M5.PoOsc[i].GranSignPo.Value = ust[85];
						break;
					case MemoryMapDevice.IdPo.idIa:
						M5.PoOsc[i].GranSignPo.Value = ust[87];
						break;
					case MemoryMapDevice.IdPo.idIb:
						M5.PoOsc[i].GranSignPo.Value = ust[86];
						break;
					case MemoryMapDevice.IdPo.idIc:
						M5.PoOsc[i].GranSignPo.Value = ust[90];
						break;
					case MemoryMapDevice.IdPo.idIn:
						M5.PoOsc[i].GranSignPo.Value = ust[91];
						break;
					case MemoryMapDevice.IdPo.idU:
						M5.PoOsc[i].GranSignPo.Value = ust[95];
						break;
					case MemoryMapDevice.IdPo.idUa:
						M5.PoOsc[i].GranSignPo.Value = ust[144];
						break;
					case MemoryMapDevice.IdPo.idUb:
						M5.PoOsc[i].GranSignPo.Value = ust[146];
						break;
					case MemoryMapDevice.IdPo.idUc:
						M5.PoOsc[i].GranSignPo.Value = ust[147];
						break;
					case MemoryMapDevice.IdPo.idUn:
						M5.PoOsc[i].GranSignPo.Value = ust[148];
						break;
					case MemoryMapDevice.IdPo.idU0:
						M5.PoOsc[i].GranSignPo.Value = ust[149];
						break;
					case MemoryMapDevice.IdPo.idF:
						M5.PoOsc[i].GranSignPo.Value = ust[150];
						break;
					case MemoryMapDevice.IdPo.idU2:
						M5.PoOsc[i].GranSignPo.Value = ust[151];
						break;
					case MemoryMapDevice.IdPo.idP3U:
						M5.PoOsc[i].GranSignPo.Value = ust[152];
						break;

					case MemoryMapDevice.IdPo.idF_K_out:
						if (M5.PoOsc[i].GranSignPo != null)
						{
							M5.PoOsc[i].GranSignPo.Value = ust[145];
						}
						for (int j = 0; j < M5.PoOsc[i].DopSettings.Count(); j++)
						{
							M5.PoOsc[i].DopSettings[j].Value = ust[M5.PoOsc[i].DopSettings[j].Id];
						}
						break;
					case MemoryMapDevice.IdPo.idK_dem8:
					case MemoryMapDevice.IdPo.idK_dem15:
					case MemoryMapDevice.IdPo.idK_dem30:
					case MemoryMapDevice.IdPo.idK_dem60:
						for (int j = 0; j < M5.PoOsc[i].DopSettings.Count(); j++)
						{
							M5.PoOsc[i].DopSettings[j].Value = ust[M5.PoOsc[i].DopSettings[j].Id];
						}
						break;
				}
			}

			for (int i = 0; i < M5.PoOscPrimary.Count(); i++)
			{
				switch ((MemoryMapDevice.IdPo)M5.PoOscPrimary[i].NumBitPo)
				{
					case MemoryMapDevice.IdPo.idI:
						M5.PoOscPrimary[i].GranSignPo.Value = ust[85];
						break;
					case MemoryMapDevice.IdPo.idIa:
						M5.PoOscPrimary[i].GranSignPo.Value = ust[87];
						break;
					case MemoryMapDevice.IdPo.idIb:
						M5.PoOscPrimary[i].GranSignPo.Value = ust[86];
						break;
					case MemoryMapDevice.IdPo.idIc:
						M5.PoOscPrimary[i].GranSignPo.Value = ust[90];
						break;
					case MemoryMapDevice.IdPo.idIn:
						M5.PoOscPrimary[i].GranSignPo.Value = ust[91];
						break;
					case MemoryMapDevice.IdPo.idU:
						M5.PoOscPrimary[i].GranSignPo.Value = ust[95];
						break;
					case MemoryMapDevice.IdPo.idUa:
						M5.PoOscPrimary[i].GranSignPo.Value = ust[144];
						break;
					case MemoryMapDevice.IdPo.idUb:
						M5.PoOscPrimary[i].GranSignPo.Value = ust[146];
						break;
					case MemoryMapDevice.IdPo.idUc:
						M5.PoOscPrimary[i].GranSignPo.Value = ust[147];
						break;
					case MemoryMapDevice.IdPo.idUn:
						M5.PoOscPrimary[i].GranSignPo.Value = ust[148];
						break;
					case MemoryMapDevice.IdPo.idU0:
						M5.PoOscPrimary[i].GranSignPo.Value = ust[149];
						break;
					case MemoryMapDevice.IdPo.idF:
						M5.PoOscPrimary[i].GranSignPo.Value = ust[150];
						break;
					case MemoryMapDevice.IdPo.idU2:
						M5.PoOscPrimary[i].GranSignPo.Value = ust[151];
						break;
					case MemoryMapDevice.IdPo.idP3U:
						M5.PoOscPrimary[i].GranSignPo.Value = ust[152];
						break;

					// Here idF_K_out is grouped with the demand ids and copies only the extra
					// settings; unlike in PoOsc, its threshold is not set.
					case MemoryMapDevice.IdPo.idF_K_out:
					case MemoryMapDevice.IdPo.idK_dem8:
					case MemoryMapDevice.IdPo.idK_dem15:
					case MemoryMapDevice.IdPo.idK_dem30:
					case MemoryMapDevice.IdPo.idK_dem60:
						for (int j = 0; j < M5.PoOscPrimary[i].DopSettings.Count(); j++)
						{
							M5.PoOscPrimary[i].DopSettings[j].Value = ust[M5.PoOscPrimary[i].DopSettings[j].Id];
						}
						break;
				}

			}
			M5.PoFlagsOsc.Value = ust[32];

			M5.OscD.Value = ust[34];
			M5.OscLength.Value = ust[153];
			M5.ListChannels.Value = ust[37];
			
			// UpdateSettings runs after OscD, OscLength and ListChannels are set, so it sees the
			// values from this call.
			M5.UpdateSettings();

			//---mb----

			M6.AddresMb.Value = ust[103];
			// Communication settings are copied one word each, and the name is built afterwards
			// from words 167 to 169.
			M6.SpeedMb.Value = ust[104];
			M6.Parity.Value = ust[105];
			M6.StopBits.Value = ust[106];
			M6.TypeProtocol.Value = ust[102];
			M6.ChAddr.Value = ust[107];
			M6.AsduAddr.Value = ust[108];
			M6.ChLen.Value = ust[109];
			M6.AsduLen.Value = ust[110];
			M6.CotLen.Value = ust[111];
			M6.IoaLen.Value = ust[112];
			M6.AcceptTimeout.Value = ust[113];
			M6.RepeatTimeout.Value = ust[114];
			M6.UseSingleCharACK.Value = ust[115];
			M6.LinkTimeout.Value = ust[116];


			M6.UseSpontaneous.Value = ust[117];
			M6.Db_i.Value = ust[118];
			M6.Db_u.Value = ust[119];

			M6.Db_f.Value = ust[120];

			M6.Db_power.Value = ust[121];

			M6.Db_cosFi.Value = ust[122];

			M6.Aos101Type.Value = ust[123];
			M6.BgPeriodSynch.Value = ust[124];
			M6.BtOff.Value = ust[154];



			M6.TimeSynch.Value = ust[125];
			M6.TimeBtMin.Value = ust[3];

			byte[] mbb1;
			byte[] mbb2;
			byte[] mbb3;
			byte[] mb;

			// The device name is packed into words 167 to 169 as 12 bytes in BitConverter order.
			// All zero bytes are dropped, not only the trailing ones, and the rest is decoded with
			// CP866, the encoding the name is written with.
			mbb1 = BitConverter.GetBytes(ust[167]);
			// Each int gives four bytes, so the buffer below holds twelve bytes before the zero
			// bytes are removed.
			mbb2 = BitConverter.GetBytes(ust[168]);
			mbb3 = BitConverter.GetBytes(ust[169]);
			mb = new byte[mbb1.Length + mbb2.Length + mbb3.Length];

			Array.Copy(mbb1, 0, mb, 0, mbb1.Length);
			Array.Copy(mbb2, 0, mb, mbb1.Length, mbb2.Length);
			Array.Copy(mbb3, 0, mb, mbb1.Length + mbb2.Length, mbb3.Length);
		
			string str;
			str = System.Text.Encoding.GetEncoding(866).GetString(mb.Where(x => x != 0).ToArray());
			
			M6.SetBlName(str);
		

			//---calibr--
			M7.Tcomp.Value = ust[28];
			// Compensation values are always loaded from the array. The device read of ADC
			// calibration below happens only in calibration write mode.
			M7.ADCcomp.Value = ust[30];
			M7.Sec_sign.Value = ust[29];

			if (IsWriteCalibr)
			{
				M7.SetIsAdcCalibr(Global.modbusClient.GetMemMap().IsAdcValFCiC());

				M7.UpdateSettings();
			}


			// M8 repeats the device info words used for pi. It takes the production date from M1
			// after SetInfoDevice has run.
			M8.U2n.Value = ust[17];
			M8.I2n.Value = ust[20];
			M8.SYS_Size.Value = ust[127];
			M8.SYS_Power.Value = ust[128];
			M8.SYS_DinCount.Value = ust[129];
			M8.SYS_DoutCount.Value = ust[130];
			M8.SYS_RS485.Value = ust[0];
			M8.SerialNum = DeviceData.SerialNum.ToString();
			M8.DateProduction = M1.DTProductionDevice_DT;

			// MUpdate reads its settings only online.
			if (!isOffline)
			{
				MUpdate.UpdateSettings();
			}

			//---------------установка параметров-----------------------
			M3.U1n.SetMvCommon(this);
			// Linking starts only after every value is assigned. M3.Fix is linked although this
			// method gives it no value.
			M3.U2n.SetMvCommon(this);
			M3.U2nDop.SetMvCommon(this);
			M3.I1n.SetMvCommon(this);
			M3.I2n.SetMvCommon(this);
			M3.ModeView.SetMvCommon(this);
			M3.Fix.SetMvCommon(this);
			M3.ColorDiods.SetMvCommon(this);
			M3.Dsp.SetMvCommon(this);
			M3.PeriodAver.SetMvCommon(this);
			M3.AvtoDel.SetMvCommon(this);
			M3.MulM.SetMvCommon(this);
			M3.MulK.SetMvCommon(this);
			M3.PosSep.SetMvCommon(this);
			M3.Bright.SetMvCommon(this);
			M3.PerUpdate.SetMvCommon(this);
			M3.Hyst.SetMvCommon(this);
			M3.ZeroZone.SetMvCommon(this);
			M3.ColorMode.SetMvCommon(this);
			M3.ColorI1.SetMvCommon(this);
			M3.ColorI2.SetMvCommon(this);
			M3.ColorI3.SetMvCommon(this);
			M3.GranI1.SetMvCommon(this);
			M3.GranI2.SetMvCommon(this);
			M3.ColorU1.SetMvCommon(this);
			M3.ColorU2.SetMvCommon(this);
			M3.ColorU3.SetMvCommon(this);
			M3.ColorU4.SetMvCommon(this);
			M3.ColorU5.SetMvCommon(this);
			M3.GranU1.SetMvCommon(this);
			M3.GranU2.SetMvCommon(this);
			M3.GranU3.SetMvCommon(this);
			M3.GranU4.SetMvCommon(this);
			M3.FreqSetting.SetMvCommon(this);
			M3.Tt.SetMvCommon(this);
			M3.Tn.SetMvCommon(this);
			M3.MaskIInv.SetMvCommon(this);
			M3.Time2.SetMvCommon(this);
			M3.NotifierRes();
            if(Global.IsNewVer105)
                M4.DoUpr.SetMvCommon(this);
			M4.DiLogic.SetMvCommon(this);
			M4.DoLog.SetMvCommon(this);
			M4.DoTtype.SetMvCommon(this);
			M4.DoRType.SetMvCommon(this);
			M4.DoInv.SetMvCommon(this);
			M4.DoTTime.SetMvCommon(this);
			M4.DoRTime.SetMvCommon(this);
			for (int i = 0; i < M4.PoDo.Count(); i++)
			{
				// The null-conditionals skip missing entries or thresholds when linking.
				M4.PoDo[i]?.GranSignPo?.SetMvCommon(this);
			}

			M4.PoFlagsDo.SetMvCommon(this);
			for (int i = 0; i < M5.PoOsc.Count(); i++)
			{
				M5.PoOsc[i]?.GranSignPo?.SetMvCommon(this);
			}
			for (int i = 0; i < M5.PoOscPrimary.Count(); i++)
			{
				M5.PoOscPrimary[i]?.GranSignPo?.SetMvCommon(this);
			}

			M5.PoFlagsOsc.SetMvCommon(this);
			M5.OscD.SetMvCommon(this);

			M5.OscLength.SetMvCommon(this);

			M5.ListChannels.SetMvCommon(this);
			M6.AddresMb.SetMvCommon(this);
			M6.SpeedMb.SetMvCommon(this);
			M6.Parity.SetMvCommon(this);
			M6.StopBits.SetMvCommon(this);
			M6.TypeProtocol.SetMvCommon(this);
			M6.ChAddr.SetMvCommon(this);
			M6.AsduAddr.SetMvCommon(this);
			M6.ChLen.SetMvCommon(this);
			M6.AsduLen.SetMvCommon(this);
			M6.CotLen.SetMvCommon(this);
			M6.IoaLen.SetMvCommon(this);
			M6.AcceptTimeout.SetMvCommon(this);
			M6.RepeatTimeout.SetMvCommon(this);
			M6.UseSingleCharACK.SetMvCommon(this);
			M6.LinkTimeout.SetMvCommon(this);
			M6.UseSpontaneous.SetMvCommon(this);
			M6.Db_i.SetMvCommon(this);
			M6.Db_u.SetMvCommon(this);
			M6.Db_f.SetMvCommon(this);
			M6.Db_power.SetMvCommon(this);
			M6.Db_cosFi.SetMvCommon(this);
			M6.Aos101Type.SetMvCommon(this);
			M6.BgPeriodSynch.SetMvCommon(this);
			M6.TimeSynch.SetMvCommon(this);
			M6.TimeBtMin.SetMvCommon(this);
			M6.BtOff.SetMvCommon(this);

			// M6 itself is linked, in addition to its individual settings.
			M6.SetMvCommon(this);

			// On success, the poll loop resumes only after every screen is filled and linked.
			IsPauseThreadUpdate = false;

			Global.IsInitDevice = true;
			return true;
		}

		#endregion

		#region BinaryFile
		/// <summary>
		/// Сохранить настройки
		/// </summary>
		public bool SaveSettingsToPK(string initialDirectory = null)
		{
			// Reads the current settings from the device before showing the dialog. A failed read
			// returns false with no dialog, while a cancelled dialog returns true with nothing
			// written.
			Int32[] ust = Global.IsNewVer105 ? Global.modbusClient.GetMemMap().GetSettingsNew1064() : Global.modbusClient.GetMemMap().GetSettings();
			// The descriptor table drives the loop below: one Setting element per entry, with
			// ust[i] as its Value. ust therefore needs at least settings.Length words.
			MemoryMapDevice.SettingsNew[] settings = MemoryMapDevice.IvaUst.GetSettings();
			string fileName = "Settings";
			if (ust == null) return false;


			System.Windows.Forms.SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			saveFileDialog1.InitialDirectory = initialDirectory == null ? "c:\\" : initialDirectory;
			saveFileDialog1.Filter = "All files (*.*)|*.*|Iris Settings (*.iris)|*.iris";
			saveFileDialog1.FilterIndex = 2;
			saveFileDialog1.RestoreDirectory = true;

			if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				fileName = saveFileDialog1.FileName;
			}
			else
			{
				return true;
			}

			XmlDocument xml = new XmlDocument();

			XmlElement root = xml.CreateElement("SettingsIris");
			xml.AppendChild(root);



			// FileMode.Create replaces an existing file. The document is built inside the using
			// block and saved to the stream before the stream is closed.
			using (var stream = new FileStream(fileName, FileMode.Create))
			{
				for (int i = 0; i < settings.Length; i++)
				{

					XmlElement settingssss = xml.CreateElement("Setting");

					// Null descriptor slots still get an element, with all metadata set to 0, so
					// element positions stay aligned with array indices.
					if (settings[i] != null)
					{


						settingssss.SetAttribute("Addr", settings[i].AddrMb.ToString());
						settingssss.SetAttribute("Divider", settings[i].Divider.ToString());

						settingssss.SetAttribute("Min", settings[i].Min.ToString());
						settingssss.SetAttribute("Max", settings[i].Max.ToString());
						settingssss.SetAttribute("Step", settings[i].Step.ToString());
					}
					else
					{
						settingssss.SetAttribute("Addr", "0");
						settingssss.SetAttribute("Divider", "0");

						settingssss.SetAttribute("Min", "0");
						settingssss.SetAttribute("Max", "0");
						settingssss.SetAttribute("Step", "0");
					}


					settingssss.SetAttribute("Value", ust[i].ToString());
					root.AppendChild(settingssss);



				}

				xml.Save(stream);
			}
			return true;
		}
		/// <summary>
		/// Загрузка настроек из файла
		/// </summary>
		public Int32[] LoadSettings(string initialDirectory = null)
		{
			// Returns null when the dialog is cancelled or the chosen file does not exist.
			string fileName = "Settings";

			XmlSerializer mySerializer = new XmlSerializer(typeof(UInt32[]));
			System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
			dlg.InitialDirectory = initialDirectory == null ? "c:\\" : initialDirectory;
			dlg.Filter = "All files (*.*)|*.*|Iris Settings (*.iris)|*.iris";
			dlg.FilterIndex = 2;
			dlg.RestoreDirectory = true;

			if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				fileName = dlg.FileName;
			}
			else
			{
				return null;
			}

			XmlDocument xml = new XmlDocument();
			// A null XmlResolver stops Load from fetching external resources referenced by the
			// file.
			xml.XmlResolver = null;

			if (File.Exists(fileName))
			{
				xml.Load(fileName);

				XmlNodeList root = xml.GetElementsByTagName("SettingsIris");
				// Setting elements are taken in document order from anywhere in the file, and the
				// result has one word per element. Only Value is read; Addr, Divider, Min, Max and
				// Step are ignored. Example: a file written with 171 slots loads as a 171-word
				// array in the same order.
				XmlNodeList xmlList = xml.GetElementsByTagName("Setting");
				Int32[] res = new Int32[(int)xmlList.Count];

				for (int i = 0; i < (int)xmlList.Count; i++)
				{
					XmlNode xmlNode = xmlList.Item(i);
					// Int32.Parse throws on a non-numeric Value. A Setting with no Value attribute
					// also throws, because GetNamedItem returns null. Either exception reaches the
					// caller.
					res[i] = Int32.Parse(xmlNode.Attributes.GetNamedItem("Value").Value);
				}
				return res;
			}

			return null;
		}


		#endregion



	}

	}
