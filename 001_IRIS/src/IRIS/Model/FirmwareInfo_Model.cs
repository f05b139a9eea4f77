/*
 * Holds one firmware item's identifier, installed and candidate version numbers and update-file
 * details for binding, raising notifications through Notifier. Assigning PathToNewFIle derives
 * NewVershion from the file name and sets IsNeedUpdate by comparing it with CurrentVershion.
 * StrIdenteficationFirmware, IdxSoftware and CurrentVershion therefore need their values before
 * the path is assigned.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;

namespace IRIS.Model
{
	public class FirmwareInfo_Model : Notifier
	{
		public FirmwareInfo_Model()
		{ }

		bool isVisible;

		public bool IsVisible
		{
			get { return isVisible; }
			set { 
					if (isVisible != value) 
					{ 
						isVisible = value;
						NotifyPropertyChangedNew("IsVisible");
					} 
				}
		}

		string StrIdenteficationFirmware_ = "";	
		public string StrIdenteficationFirmware
		{
			// The identifier ends with IdxSoftware unless that is -1, so base "FW" with
			// IdxSoftware 2 reads as "FW2".
			get { return StrIdenteficationFirmware_ + (IdxSoftware != -1 ? IdxSoftware.ToString() : ""); }
			set { StrIdenteficationFirmware_ = value; }
		}
		public string Name { get; set; }
		
		int CurrentVershion_ = 1;
		public int CurrentVershion
		{
			get { return CurrentVershion_ ; }
			set 
			{
				CurrentVershion_ = value;
				NotifyPropertyChangedNew("CurrentVershion");
			}
		}

		int IdxSoftware_ = -1;
		public int IdxSoftware
		{
			get { return IdxSoftware_; }
			set
			{
				IdxSoftware_ = value;
				NotifyPropertyChangedNew("IdxSoftware");
			}
		}

		int NewVershion_ = 2;
		public int NewVershion
		{
			get { return NewVershion_; }
			set
			{
				NewVershion_ = value;
				NotifyPropertyChangedNew("NewVershion");
			}
		}

        string FileNameForDevice_;
		public string FileNameForDevice
		{
            get { return FileNameForDevice_; }
			set
			{
                FileNameForDevice_ = value;
			}
		}

        string PathToNewFIle_;
		public string PathToNewFIle
		{
            get { return PathToNewFIle_; }
			set
			{
                PathToNewFIle_ = value; 

				// The identifier is cut out of the name before the first digit run is taken, so
				// its own digits are not read as the version. For "FW2_v15.bin" with identifier
				// "FW2" the name becomes "_v15" and the version 15; without the cut it would read
				// 2.
				string pattern = @"([0-9]+)";

				string txt = Path.GetFileNameWithoutExtension(PathToNewFIle);
				int pos = txt.IndexOf(StrIdenteficationFirmware);
				if (pos >= 0)
				{
					txt = txt.Remove(pos, StrIdenteficationFirmware.Length);
				}

				string strVer = Regex.Match(txt, pattern).Value;
				int main_ver = 0;
				// A name with no digits leaves main_ver at 0, so no update is flagged unless
				// CurrentVershion is below 0.
				int.TryParse(strVer, out main_ver);

				// The comparison is strict: a file with the same version as the installed one
				// gives IsNeedUpdate false.
				if (main_ver > CurrentVershion_)
				{
					IsNeedUpdate = true;
				}
				else
				{
					IsNeedUpdate = false;
				}

				NewVershion = main_ver;
				NotifyPropertyChanged("NewVershion");
				NotifyPropertyChanged("IsNeedUpdate");

                NotifyPropertyChangedNew("PathToNewFIle");
			}
		}

		bool IsNeedUpdate_;
		public bool IsNeedUpdate          
		{
			get { return IsNeedUpdate_; }
			set
			{
				IsNeedUpdate_ = value;
				NotifyPropertyChangedNew("IsNeedUpdate");
			}
		}

		string FileFormat_;
		public string FileFormat
		{
			get { return FileFormat_; }
			set
			{
				FileFormat_ = value;
				NotifyPropertyChangedNew("FileFormat");
			}
		}
        public string UpdDevicePath { get; set; }
        public bool IsZip;

        public string ZipPwd = "";
	}
}
