/*
 * Copies data between a DeviceConfiguration.Config, which is a list of named sections with typed
 * bodies, and the editing models: signal name lists, the FL Project and the FMM view model.
 * UpdateForIrisDin writes the I/O and tele-signal sections, and the Get*Names and GetToIds methods
 * read the same sections back into lists of the same shape. The binding methods walk the output
 * sections in the order they sit in config.Sections and keep one running counter. Because of this,
 * a DO or AO index is a flat position across every section of that type. SetProject and GetProject
 * move the diagram and bytecode in and out of sections keyed by module address, and GetProject
 * also builds a fixed catalog of device signals. Every method changes the objects passed in. The
 * only shared static data is the read-only measurement table.
 */
using DeviceConfiguration.Sections;
using IRIS.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Tumbleweed.Models;
using Sections = DeviceConfiguration.Sections;
using static Tumbleweed.Models.Project;

namespace Configuration
{
	/// <summary>
	/// Stateless static helpers. Every method works only on the config and models passed in.
	/// </summary>
	public class ConfigHelper
	{
		
		/// <summary>
		/// Gives an empty string, not null, when there is no DevInfo section, when it has no body,
		/// or when its body is of another type.
		/// </summary>
		public static string GetDevName(DeviceConfiguration.Config config)
		{
			var section = config.GetSection("DevInfo");
			if (section != null && section.Body != null && (section.Body is DeviceConfiguration.Sections.DevInfo))
			{
				return (section.Body as DeviceConfiguration.Sections.DevInfo).DevName;
			}
			return "";
		}

		/// <summary>
		/// Rebuilds the I/O and tele sections from name and id lists, creating any section that is
		/// missing. Input sections get a new body on each call, so their old entries are dropped.
		/// Output sections reuse their existing body, so the Ids set by SetFlOutputBinding survive
		/// a rename. DiNames and DoNames are not null-checked. AiNames and AoNames may be null.
		/// TiNames and ToIds need an entry at every GroupIdx of their group tables.
		/// </summary>
		public static void UpdateForIrisDin(DeviceConfiguration.Config config, List<string> DiNames, List<string> DoNames, List<string> AiNames, List<string> AoNames, List<List<string>> TiNames, List<List<uint>> ToIds)
		{
			// A DevInfo section is added only when none exists. An existing one, including its
			// name, is left as it is.
			var section = config.GetSection("DevInfo");
			if (section == null)
			{
				section = new DeviceConfiguration.Sections.BaseSection("DevInfo");

				DeviceConfiguration.Sections.DevInfo body = new DeviceConfiguration.Sections.DevInfo(1);
				body.DevName = "Ирис-din";
				body.Version = 1;
				section.Body = body;
				config.Sections.Add(section);
			}

			// Дискретные входы
			section = config.GetSection("DInpExt" + 1);
			if (section == null)
			{
				section = new DeviceConfiguration.Sections.BaseSection("DInpExt" + 1);
				config.Sections.Add(section);
			}

			// The old body is replaced, not merged, so the input list is exactly DiNames.
			DeviceConfiguration.Sections.DInpExt body1 = new DeviceConfiguration.Sections.DInpExt(1, 1);
			for (ushort i = 0; i < DiNames.Count; i++)
			{
				// Number restarts every eight entries: i = 10 gives Number 3. The Id is built from
				// the flat index i, which is the same index GetProject uses for its BinaryIn
				// catalog.
				body1.DInputs.Add(new DInput() { Number = (ushort)((i % 8) + 1), Id = FlHelper.GetFlSignalUID(FlHelper.FlSignalType.BinaryIn, i), Name = DiNames[i] });
			}

			body1.Count = (ushort)body1.DInputs.Count;

			section.Body = body1;

			// Дискретные выходы
			section = config.GetSection("DOutExt" + 1);
			if (section == null)
			{
				section = new DeviceConfiguration.Sections.BaseSection("DOutExt" + 1);
				config.Sections.Add(section);
			}

			// A null body gives a new one. A body of any other type makes this cast throw
			// InvalidCastException.
			DeviceConfiguration.Sections.DOutExt body2 = (DOutExt)section.Body;
			if(body2 == null)
			{
				body2 = new DeviceConfiguration.Sections.DOutExt(1, 1);
			}

			for (ushort i = 0; i < DoNames.Count; i++)
			{
				// The list only grows. Existing outputs past DoNames.Count stay, along with their
				// names and Ids.
				if (body2.DOutputs.Count <= i)
				{
					body2.DOutputs.Add(new DOutput());
				}
				// Numbers cycle 1 to 4: i = 5 gives Number 2.
				body2.DOutputs[i].Number = (ushort)((i % 4) + 1);
				body2.DOutputs[i].Name = DoNames[i];
			}

			// Count is the full list size, which can be larger than DoNames.Count when the old
			// body had more outputs.
			body2.Count = (ushort)body2.DOutputs.Count;

			section.Body = body2;

			// Аналоговые входы
			section = config.GetSection("AInpExt" + 1);
			if (section == null)
			{
				section = new DeviceConfiguration.Sections.BaseSection("AInpExt" + 1);
				config.Sections.Add(section);
			}

			DeviceConfiguration.Sections.AInpExt body3 = new DeviceConfiguration.Sections.AInpExt(1, 1);
			// A null AiNames leaves an empty body with Count 0.
			for (ushort i = 0; AiNames!=null && i < AiNames.Count; i++)
			{
				body3.AInputs.Add(new AInput() { Number = (ushort)((i % 4) + 1), Id = FlHelper.GetFlSignalUID(FlHelper.FlSignalType.AnalogIn, i), Name = AiNames[i] });
			}

			body3.Count = (ushort)body3.AInputs.Count;

			section.Body = body3;

			// Аналоговые выходы
			section = config.GetSection("AOutExt" + 1);
			if (section == null)
			{
				section = new DeviceConfiguration.Sections.BaseSection("AOutExt" + 1);
				config.Sections.Add(section);
			}

			// Same reuse rule as the discrete outputs, so analog output bindings are kept across
			// calls.
			DeviceConfiguration.Sections.AOutExt body4 = (DeviceConfiguration.Sections.AOutExt)section.Body;
			if (body4 == null)
			{
				body4 = new DeviceConfiguration.Sections.AOutExt(1, 1);
			}

			for (ushort i = 0; AoNames != null && i < AoNames.Count; i++)
			{
				if (body4.AOutputs.Count <= i)
				{
					body4.AOutputs.Add(new AOutput());
				}
				body4.AOutputs[i].Number = (ushort)((i % 4) + 1);
				body4.AOutputs[i].Name = AoNames[i];
			}

			body4.Count = (ushort)body4.AOutputs.Count;

			section.Body = body4;


			// Телевходы
			foreach (var groupInfo in TeleInput.GroupInfo)
			{
				section = config.GetSection("TInpExt" + groupInfo.GroupIdx);
				if (section == null)
				{
					section = new DeviceConfiguration.Sections.BaseSection("TInpExt" + groupInfo.GroupIdx);
					config.Sections.Add(section);
				}
					
				// Each tele-input section header gets Compress = 2 on every call, whether the
				// section is new or not.
				section.Header.Compress = 2;

				// Numbers are 1-based within the group. The UID index is shifted by the group's
				// SignalOffset, the same shift GetProject applies.
				DeviceConfiguration.Sections.TInpExt body = new DeviceConfiguration.Sections.TInpExt((byte)groupInfo.Group, 1);

				for (ushort i = 0; i < TiNames[groupInfo.GroupIdx].Count; i++)
				{
					body.TInputs.Add(new TInput() { Number = (ushort)(i + 1), Id = FlHelper.GetFlSignalUID(FlHelper.FlSignalType.TeleInput, groupInfo.SignalOffset + i), Name = TiNames[groupInfo.GroupIdx][i] });
				}

				body.Count = (ushort)body.TInputs.Count;

				section.Body = body;
			}

			// Телевыходы
			foreach (var groupInfo in TeleOutput.GroupInfo)
			{
				section = config.GetSection("TOutExt" + groupInfo.GroupIdx);
				if (section == null)
				{
					section = new DeviceConfiguration.Sections.BaseSection("TOutExt" + groupInfo.GroupIdx);
					config.Sections.Add(section);
				}

				// A new body on each call. The tele-output content comes only from ToIds.
				DeviceConfiguration.Sections.TOutExt body = new DeviceConfiguration.Sections.TOutExt((byte)groupInfo.Group, 1);

				for (ushort i = 0; i < ToIds[groupInfo.GroupIdx].Count; i++)
				{
					// uint.MaxValue marks an unbound slot, and no entry is written for it. Later
					// entries still use i + 1, so Numbers can have gaps that GetToIds restores by
					// position.
					if (ToIds[groupInfo.GroupIdx][i] != uint.MaxValue)
					{
						body.TOutputs.Add(new TOutput() { Number = (ushort)(i + 1), Id = ToIds[groupInfo.GroupIdx][i] });
					}
				}

				body.Count = (ushort)body.TOutputs.Count;

				section.Body = body;
			}
		}

		/// <summary>
		/// Splits the device UID into a type and an index, then counts outputs of that type across
		/// sections in order until it reaches that index, and sets the item's Id there. Example:
		/// two DOutExt sections of four outputs and index 5 reach the second output of the second
		/// section. Returns true only when the Id changed. It returns false when the Id already
		/// matched or the index is past the last output. Other signal types throw.
		/// </summary>
		public static bool SetFlOutputBinding(DeviceConfiguration.Config config, uint deviceSignalUid, uint flSignalUid)
		{
			var io = 0;
			var sigType = FlHelper.GetFlSignalTypeByUID(deviceSignalUid);
			var deviceSigId = FlHelper.GetFlSignalIdByUID(deviceSignalUid);

			switch (sigType) 
			{
				case FlHelper.FlSignalType.BinaryOut:

					foreach (var s in config.Sections)
					{
						if (s.Body != null && s.Body is DeviceConfiguration.Sections.DOutExt)
						{
							foreach (var item in (s.Body as DeviceConfiguration.Sections.DOutExt).DOutputs)
							{
								// The comparison uses the value before the increment, so the first
								// item is index 0.
								if (io++ == deviceSigId)
								{
									if (item.Id != flSignalUid)
									{
										item.Id = flSignalUid;
										return true;
									}
									else
									{
										return false;
									}
								}
							}
						}
					}
					break;
				case FlHelper.FlSignalType.AnalogOut:

					foreach (var s in config.Sections)
					{
						if (s.Body != null && s.Body is DeviceConfiguration.Sections.AOutExt)
						{
							foreach (var item in (s.Body as DeviceConfiguration.Sections.AOutExt).AOutputs)
							{
								if (io++ == deviceSigId)
								{
									if (item.Id != flSignalUid)
									{
										item.Id = flSignalUid;
										return true;
									}
									else
									{
										return false;
									}
								}
							}
						}
					}
					break;
				default:
					throw new Exception("Неизвестны uid сигнала ГЛ:" + deviceSignalUid.ToString());
			}

			return false;
		}

		/// <summary>
		/// Finds the section named "TOutExt" plus groupIdx and matches an output by its 1-based
		/// Number, not by its list position. Returns false when no section has that name.
		/// </summary>
		public static bool SetFlTeleOutputBinding(DeviceConfiguration.Config config, uint groupIdx, uint signalIdx, uint flSignalUid)
		{
			var sectionName = "TOutExt" + groupIdx;
			foreach (var s in config.Sections)
			{
				if (s.Header.SectionName == sectionName)
				{
					var outputs = (s.Body as DeviceConfiguration.Sections.TOutExt).TOutputs;
					foreach (var output in outputs)
					{
						if (output.Number == (signalIdx + 1))
						{
							if (output.Id != flSignalUid)
							{
								output.Id = flSignalUid;
								return true;
							}
							else
							{
								return false;
							}
						}
					}
					// When no output with this Number exists, one is appended, the section Count
					// is updated and true is returned.
					outputs.Add(new TOutput() { Number = (ushort)(signalIdx + 1), Id = flSignalUid });
					(s.Body as DeviceConfiguration.Sections.TOutExt).Count = (ushort)outputs.Count;
					return true;
				}
			}
			
			return false;
		}

		/// <summary>
		/// Reverse of GetDoSourceByDoIdx. Returns the first output bound to sourceUid, or -1 when
		/// none is.
		/// </summary>
		public static int GetDoIdxByBinding(DeviceConfiguration.Config config, uint sourceUid)
		{			
			int io = 0;
			foreach (var s in config.Sections)
			{
				if (s.Body != null && s.Body is DeviceConfiguration.Sections.DOutExt)
				{
					foreach (var item in (s.Body as DeviceConfiguration.Sections.DOutExt).DOutputs)
					{
						if (item.Id == sourceUid)
						{
							// Returns the flat index across all DOutExt sections, the same one
							// used by GetDoSourceByDoIdx.
							return io;
						}
						io++;
					}
				}
			}			
			return -1;
		}

		/// <summary>
		/// Returns uint.MaxValue when doIdx is past the last output, the same value that marks an
		/// unbound slot elsewhere in this class.
		/// </summary>
		public static uint GetDoSourceByDoIdx(DeviceConfiguration.Config config, uint doIdx)
		{
			uint io = 0;
			foreach (var s in config.Sections)
			{
				if (s.Body != null && s.Body is DeviceConfiguration.Sections.DOutExt)
				{
					foreach (var item in (s.Body as DeviceConfiguration.Sections.DOutExt).DOutputs)
					{
						if (doIdx == io)
						{
							return item.Id;
						}
						io++;
					}
				}
			}
			return uint.MaxValue;
		}

		/// <summary>
		/// Counts across AOutExt sections in config order, like GetDoSourceByDoIdx does for
		/// discrete outputs.
		/// </summary>
		public static uint GetAoSourceByAoIdx(DeviceConfiguration.Config config, uint aoIdx)
		{
			uint io = 0;
			foreach (var s in config.Sections)
			{
				if (s.Body != null && s.Body is DeviceConfiguration.Sections.AOutExt)
				{
					foreach (var item in (s.Body as DeviceConfiguration.Sections.AOutExt).AOutputs)
					{
						if (aoIdx == io)
						{
							return item.Id;
						}
						io++;
					}
				}
			}
			return uint.MaxValue;
		}

		/// <summary>
		/// Only the first match is returned, so if two outputs share sourceUid the later one is
		/// never found.
		/// </summary>
		public static int GetAoIdxByBinding(DeviceConfiguration.Config config, uint sourceUid)
		{
			int io = 0;
			foreach (var s in config.Sections)
			{
				if (s.Body != null && s.Body is DeviceConfiguration.Sections.AOutExt)
				{
					foreach (var item in (s.Body as DeviceConfiguration.Sections.AOutExt).AOutputs)
					{
						if (item.Id == sourceUid)
						{
							// Returns the flat index across all AOutExt sections, the same one
							// used by GetAoSourceByAoIdx.
							return io;
						}
						io++;
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// The section names come from Config and depend on moduleAddress, which defaults to -1. A
		/// missing section is created only when the project has non-empty data. An existing section
		/// is always overwritten, even with a null or empty diagram or bytecode.
		/// </summary>
		public static void SetProject(DeviceConfiguration.Config cfg, Project project, int moduleAddress = -1)
		{
			var section = cfg.GetSection(DeviceConfiguration.Config.GetNameOfAlgorithmDiagramSection(moduleAddress));
			if (section == null && project.Diagram != null && project.Diagram.Length > 0)
			{
				section = new DeviceConfiguration.Sections.BaseSection(DeviceConfiguration.Config.GetNameOfAlgorithmDiagramSection(moduleAddress)) { Body = new Sections.FLDiagram() };
				cfg.Sections.Add(section);
			}

			if (section != null)
			{
				section.Header.Compress = 2;
			}

			// If the existing body is of another type, the diagram is not written.
			if (section != null && (section.Body) is Sections.FLDiagram fd)			
			{
				fd.DiagramData = project.Diagram;			
			}

			section = cfg.GetSection(DeviceConfiguration.Config.GetNameOfAlgorithmBytecodeSection(moduleAddress));
			if (section == null && project.Bytecode != null && project.Bytecode.Length > 0)
			{
				section = new DeviceConfiguration.Sections.BaseSection(DeviceConfiguration.Config.GetNameOfAlgorithmBytecodeSection(moduleAddress)) { Body = new Sections.FLByteCode() };
				cfg.Sections.Add(section);
			}
			// BytecodeVersion is always 1. Both output property lists are replaced, not merged,
			// and they stay empty when the project's lists are null.
			if (section != null && (section.Body) is Sections.FLByteCode fbc)
			{
				fbc.BytecodeData = project.Bytecode;
				fbc.BytecodeVersion = 1;
				fbc.DiscreteOutputSignalProps = new System.Collections.ObjectModel.ObservableCollection<Sections.OutputSignalProperties>();
				if (project.AlgorithmBinaryOutputSignals != null)
				{
					foreach (var s in project.AlgorithmBinaryOutputSignals)
					{
						var sp = new Sections.OutputSignalProperties() { Name = s.Name, SignalIdentifier = s.ID };
						fbc.DiscreteOutputSignalProps.Add(sp);
					}
				}

				fbc.AnalogOutputSignalProps = new System.Collections.ObjectModel.ObservableCollection<Sections.OutputSignalProperties>();
				if (project.AlgorithmAnalogOutputSignals != null)
				{
					foreach (var s in project.AlgorithmAnalogOutputSignals)
					{
						var sp = new Sections.OutputSignalProperties() { Name = s.Name, SignalIdentifier = s.ID };
						fbc.AnalogOutputSignalProps.Add(sp);
					}
				}
			}
		}

		/// <summary>
		/// The limits and the 4 ms cycle are fixed values, not read from the config. The device
		/// signal catalog below is built on every call, even when no diagram or bytecode section
		/// exists.
		/// </summary>
		public static Project GetProject(DeviceConfiguration.Config cfg, int moduleAddress = -1)
		{
			var project = new Project();
			project.DeviceName = GetDevName(cfg);
			project.MaxDiagramSize = 65536;
			project.MaxBytecodeSize = 65536;
			project.MaxNumberOfAnalogOutputSignals = 64;
			project.MaxNumberOfBinaryOutputSignals = 128;
			project.MaxTotalNumberOfFunctionalElements = 3000;
			project.MaxNumberOfFunctionalElementsPerSheet = 500;
			project.DeviceCycleMs = 4;

			var section =  cfg.GetSection(DeviceConfiguration.Config.GetNameOfAlgorithmDiagramSection(moduleAddress)); 
			if (section != null)
			{
				if ((section.Body) is Sections.FLDiagram fd)
				{
					project.Diagram = fd.DiagramData;
				}
			}

			section = cfg.GetSection(DeviceConfiguration.Config.GetNameOfAlgorithmBytecodeSection(moduleAddress));
			if (section != null)
			{
				if ((section.Body) is Sections.FLByteCode fbc)
				{
					project.Bytecode = fbc.BytecodeData;
					// These lists are created only when a bytecode section exists. Otherwise the
					// Project keeps whatever its own constructor sets.
					project.AlgorithmBinaryOutputSignals = new List<AlgorithmBinaryOutputSignal>();
					if (fbc.DiscreteOutputSignalProps != null)
					{
						foreach (var s in fbc.DiscreteOutputSignalProps)
						{
							var sp = new AlgorithmBinaryOutputSignal() { Name = s.Name, ID = s.SignalIdentifier };
							project.AlgorithmBinaryOutputSignals.Add(sp);
						}
					}

					project.AlgorithmAnalogOutputSignals = new List<AlgorithmAnalogOutputSignal>();
					if (fbc.AnalogOutputSignalProps != null)
					{
						foreach (var s in fbc.AnalogOutputSignalProps)
						{
							var sp = new AlgorithmAnalogOutputSignal() { Name = s.Name, ID = s.SignalIdentifier };
							project.AlgorithmAnalogOutputSignals.Add(sp);
						}
					}
				}
			}			

			// Separator placed between the group part and the signal part of every catalog name.
			string sp_ = "@";

			project.DeviceAnalogInputSignals = new List<DeviceAnalogInputSignal>();
			// Each table entry yields one primary signal here and one secondary signal in the next
			// loop, so the table's 33 entries give 66 analog inputs. The table ids are used as
			// written and are not contiguous.
			for (uint i = 0; i < idinMeausreDefs.Length; i++)
			{
				project.DeviceAnalogInputSignals.Add(new DeviceAnalogInputSignal() { ID = FlHelper.GetFlSignalUID(FlHelper.FlSignalType.AnalogIn, idinMeausreDefs[i].id), Name = "Первич.изм." + sp_ + idinMeausreDefs[i].name });
			}
			for (uint i = 0; i < idinMeausreDefs.Length; i++)
			{
				project.DeviceAnalogInputSignals.Add(new DeviceAnalogInputSignal() { ID = FlHelper.GetFlSignalUID(FlHelper.FlSignalType.AnalogInSecondary, idinMeausreDefs[i].id), Name = "Вторич.изм." + sp_ + idinMeausreDefs[i].name });
			}

			project.DeviceBinaryInputSignals = new List<DeviceBinaryInputSignal>();
			// Pairs of a system-signal index and a display name. Each pair becomes one
			// BinarySystemSignal entry.
			var bodyError = new List<(uint, string)>()
			{
				(22, "Общая ошибка аппаратной конфигурации (обращение к несуществующему входу или выходу)"),
				(2,"Нет связи с модулем DIDO"),
				(23,"Нет связи с модулем аналоговых входов/выходов AIAO1"),
				(24,"Нет связи с модулем аналоговых входов/выходов AIAO2")
			};

			foreach (var e in bodyError)
			{
				project.DeviceBinaryInputSignals.Add(new DeviceBinaryInputSignal() { ID = FlHelper.GetFlSignalUID(FlHelper.FlSignalType.BinarySystemSignal, e.Item1), Name = "Самодиагностика" + sp_ + e.Item2 });
			}

			
			var diNames = GetDiNames(cfg);

			// 200 fixed inputs in 25 slots of 8. For example, i = 13 gives slot 2, input 6. The
			// configured name is appended only when GetDiNames returned that many entries.
			for (int i = 0; i < 8 * 25; i++)
			{
				var slot = (i / 8) + 1;
				var inp = (i % 8) + 1;
				project.DeviceBinaryInputSignals.Add(new DeviceBinaryInputSignal() { ID = FlHelper.GetFlSignalUID(FlHelper.FlSignalType.BinaryIn, (uint)i), Name = $"DIDO{slot}{sp_}DI{inp} {(diNames != null && diNames.Count > i ? diNames[i] : "")}" });
			}

			var tiNames = GetTiNames(cfg);

			foreach (var groupInfo in TeleInput.GroupInfo)
			{
				// Adds 80 entries for each tele-input group, whether or not a section exists for
				// it. The lookup is skipped when GetTiNames left a null for the group.
				for (uint i = 0; i < 40 * 2; i++)
				{
					var diName = "";
					if ((groupInfo.GroupIdx < tiNames.Count) && (tiNames[groupInfo.GroupIdx] != null))
					{
						var correctedIdx = (int)i;
						// In DOUBLE_CMD groups, two signals share one configured name: i = 4 and i
						// = 5 both read name 2.
						if (groupInfo.Type == TeleInput.InTypes.DOUBLE_CMD)
						{
							correctedIdx /= 2;
						}
						if (correctedIdx < tiNames[groupInfo.GroupIdx].Count)
							diName = " " + tiNames[groupInfo.GroupIdx][correctedIdx];
					}

					project.DeviceBinaryInputSignals.Add(new DeviceBinaryInputSignal() { ID = FlHelper.GetFlSignalUID(FlHelper.FlSignalType.TeleInput, groupInfo.SignalOffset + i), Name = $"{groupInfo.Name}{sp_}{groupInfo.GetSignalDefaultNameFl(i)}{diName}" });
				}
			}
			
			return project;
		}

		/// <summary>
		/// Pairs a measurement index used to build analog UIDs with its display suffix.
		/// </summary>
		private class IrisDinMeasDescription
		{
			public uint id;
			public string name;
		}
		/// <summary>
		/// The order of this table sets the order of the analog catalog in GetProject.
		/// </summary>
		private static IrisDinMeasDescription[] idinMeausreDefs = new IrisDinMeasDescription[]{
							new IrisDinMeasDescription() { id = 0, name = "Ia" },
							new IrisDinMeasDescription() { id = 1, name = "Ib" },
							new IrisDinMeasDescription() { id = 2, name = "Ic" },
							new IrisDinMeasDescription() { id = 3, name = "Ua" },
							new IrisDinMeasDescription() { id = 4, name = "Ub" },
							new IrisDinMeasDescription() { id = 5, name = "Uc" },
							new IrisDinMeasDescription() { id = 6, name = "Uab" },
							new IrisDinMeasDescription() { id = 7, name = "Ubc" },
							new IrisDinMeasDescription() { id = 8, name = "Uca" },
							new IrisDinMeasDescription() { id = 9, name = "3u0" },
							new IrisDinMeasDescription() { id = 10, name = "F" },
							new IrisDinMeasDescription() { id = 11, name = "CosFi" },
							new IrisDinMeasDescription() { id = 12, name = "P" },
							new IrisDinMeasDescription() { id = 13, name = "Q" },
							new IrisDinMeasDescription() { id = 14, name = "S" },
							new IrisDinMeasDescription() { id = 15, name = "I2" },
							new IrisDinMeasDescription() { id = 16, name = "U2" },
							new IrisDinMeasDescription() { id = 17, name = "3I0" },
							new IrisDinMeasDescription() { id = 18, name = "Pп." },
							new IrisDinMeasDescription() { id = 19, name = "Pг." },
							new IrisDinMeasDescription() { id = 20, name = "Qп." },
							new IrisDinMeasDescription() { id = 21, name = "Qг." },
							new IrisDinMeasDescription() { id = 22, name = "Sп." },
							new IrisDinMeasDescription() { id = 23, name = "Sг." },
							new IrisDinMeasDescription() { id = 25, name = "Ib_р." },
							new IrisDinMeasDescription() { id = 26, name = "AIAO1_AI1" },
							new IrisDinMeasDescription() { id = 27, name = "AIAO1_AI2" },
							new IrisDinMeasDescription() { id = 28, name = "AIAO1_AI3" },
							new IrisDinMeasDescription() { id = 29, name = "AIAO1_AI4" },
							new IrisDinMeasDescription() { id = 30, name = "AIAO2_AI1" },
							new IrisDinMeasDescription() { id = 31, name = "AIAO2_AI2" },
							new IrisDinMeasDescription() { id = 32, name = "AIAO2_AI3" },
							new IrisDinMeasDescription() { id = 33, name = "AIAO2_AI4" }
						};

		/// <summary>
		/// Joins the names of all DInpExt sections in config order. A null DInputs makes the lifted
		/// comparison false, so that section adds nothing.
		/// </summary>
		public static List<string> GetDiNames(DeviceConfiguration.Config cfg)
		{
			var diNames = new List<string>();
			foreach (var s in cfg.Sections)
			{
				if (s.Body != null && s.Body is DeviceConfiguration.Sections.DInpExt)
				{
					for (int i = 0; i < (s.Body as DeviceConfiguration.Sections.DInpExt).DInputs?.Count; i++)
					{
						var item = (s.Body as DeviceConfiguration.Sections.DInpExt).DInputs[i];
						diNames.Add(item.Name);
					}
				}
			}
			return diNames;
		}

		/// <summary>
		/// Same walk as GetDiNames over DOutExt bodies. The position in the result matches the flat
		/// DO index used by the binding methods.
		/// </summary>
		public static List<string> GetDoNames(DeviceConfiguration.Config cfg)
		{
			var doNames = new List<string>();
			foreach (var s in cfg.Sections)
			{
				if (s.Body != null && s.Body is DeviceConfiguration.Sections.DOutExt)
				{
					for (int i = 0; i < (s.Body as DeviceConfiguration.Sections.DOutExt).DOutputs?.Count; i++)
					{
						var item = (s.Body as DeviceConfiguration.Sections.DOutExt).DOutputs[i];
						doNames.Add(item.Name);
					}
				}
			}
			return doNames;
		}

		/// <summary>
		/// Same walk over AInpExt bodies. The result can be passed back as AiNames to
		/// UpdateForIrisDin.
		/// </summary>
		public static List<string> GetAiNames(DeviceConfiguration.Config cfg)
		{
			var aiNames = new List<string>();
			foreach (var s in cfg.Sections)
			{
				if (s.Body != null && s.Body is DeviceConfiguration.Sections.AInpExt)
				{
					for (int i = 0; i < (s.Body as DeviceConfiguration.Sections.AInpExt).AInputs?.Count; i++)
					{
						var item = (s.Body as DeviceConfiguration.Sections.AInpExt).AInputs[i];
						aiNames.Add(item.Name);
					}
				}
			}
			return aiNames;
		}

		/// <summary>
		/// Same walk over AOutExt bodies, in the order that GetAoSourceByAoIdx counts.
		/// </summary>
		public static List<string> GetAoNames(DeviceConfiguration.Config cfg)
		{
			var aoNames = new List<string>();
			foreach (var s in cfg.Sections)
			{
				if (s.Body != null && s.Body is DeviceConfiguration.Sections.AOutExt)
				{
					for (int i = 0; i < (s.Body as DeviceConfiguration.Sections.AOutExt).AOutputs?.Count; i++)
					{
						var item = (s.Body as DeviceConfiguration.Sections.AOutExt).AOutputs[i];
						aoNames.Add(item.Name);
					}
				}
			}
			return aoNames;
		}


		/// <summary>
		/// Returns one slot per TeleInput group, left null when the config has no section for that
		/// group. The slot is chosen by the first run of digits in the section name: "TInpExt3"
		/// goes to slot 3.
		/// </summary>
		public static List<List<string>> GetTiNames(DeviceConfiguration.Config cfg)
		{
			var tiNames = new List<List<string>>();
			foreach (var groupInfo in TeleInput.GroupInfo)
			{
				tiNames.Add(null);
			}
			foreach (var s in cfg.Sections)
			{
				if (s.Body != null && s.Body is DeviceConfiguration.Sections.TInpExt)
				{
					var idx = 0;
					string sp = "([0-9]+)";
					// With no digits in the name, the match is empty, TryParse fails and idx
					// becomes 0.
					int.TryParse(Regex.Match(s.Header.SectionName, sp).Value, out idx);
					var list = new List<string>();
					for (int i = 0; i < (s.Body as DeviceConfiguration.Sections.TInpExt).TInputs?.Count; i++)
					{
						var item = (s.Body as DeviceConfiguration.Sections.TInpExt).TInputs[i];
						list.Add(item.Name);
					}

					// A parsed index with no matching group throws instead of being ignored.
					if (idx < tiNames.Count)
					{
						tiNames[idx] = list;
					}
					else
					{
						throw new Exception("Unknown section " + s.Header.SectionName);
					}
				}
			}
			return tiNames;
		}

		/// <summary>
		/// Every group list starts filled with uint.MaxValue, sized by the group's signal count.
		/// Each output is then placed at Number - 1. Example: Number 3 with Id 7 sets list[2] = 7
		/// and leaves the rest unbound. UpdateForIrisDin writes this shape back.
		/// </summary>
		public static List<List<uint>> GetToIds(DeviceConfiguration.Config cfg)
		{
			var toIds = new List<List<uint>>();
			foreach (var groupInfo in TeleOutput.GroupInfo)
			{
				var list = new List<uint>();
				list.AddRange(Enumerable.Repeat(uint.MaxValue, (int)groupInfo.GetSignalCount()));
				toIds.Add(list);
			}

			foreach (var s in cfg.Sections)
			{
				if (s.Body != null && s.Body is DeviceConfiguration.Sections.TOutExt)
				{
					var idx = 0;
					string sp = "([0-9]+)";
					int.TryParse(Regex.Match(s.Header.SectionName, sp).Value, out idx);
					var list = new List<uint>();
					list.AddRange(Enumerable.Repeat(uint.MaxValue, (int)TeleOutput.GroupInfo[idx].GetSignalCount()));
					for (int i = 0; i < (s.Body as DeviceConfiguration.Sections.TOutExt).TOutputs?.Count; i++)
					{
						var item = (s.Body as DeviceConfiguration.Sections.TOutExt).TOutputs[i];
						// A Number of 0, or one beyond the group's signal count, is dropped
						// without an error.
						if (item.Number > 0 && item.Number - 1 < list.Count)
						{
							list[item.Number - 1] = item.Id;
						}
					}

					if (idx < toIds.Count)
					{
						toIds[idx] = list;
					}
					else
					{
						throw new Exception("Unknown section " + s.Header.SectionName);
					}
				}
			}
			return toIds;
		}

		/// <summary>
		/// Always puts a new FmmAddrSection into the "Fmm" section, so no old addresses are kept.
		/// fmm.CoeffList must hold at least as many items as the body's coefficient array, and
		/// ByteOrderIdx must be a valid index into ByteOrderList.
		/// </summary>
		public static void SetFmm(DeviceConfiguration.Config cfg, FmmViewModel fmm)
		{
			var body = new DeviceConfiguration.Sections.FmmAddrSection(1);

			var section = cfg.GetSection("Fmm");
			if (section == null)
			{
				section = new DeviceConfiguration.Sections.BaseSection("Fmm");
				cfg.Sections.Add(section);
			}
			if (section != null)
			{
				// The body is attached before it is filled. Later writes reach the section because
				// they go through the same reference.
				section.Body = body;
			}

			body.IsEnabled = (ushort)(fmm.IsEnabled ? 1 : 0);
			body.BaseAddr = fmm.BaseAddr;
			body.ByteOrder = (ushort)fmm.ByteOrderList[fmm.ByteOrderIdx].Id;
			body.Count = (ushort)fmm.AddrList.Count;
			for (int i = 0; i < body.CoeffList.Length; i++)
			{
				body.CoeffList[i] = fmm.CoeffList[i].fval;
			}
			foreach (var item in fmm.AddrList)
			{
				body.FmmAddrs.Add(new FmmAddr() { AddrOffset = item.AddrOffset, DataId = item.DataId, DataTypeId = item.DataTypeId });
			}

		}

		/// <summary>
		/// Falls back to a default FmmAddrSection when the section is missing or has another body
		/// type, so the view model is always reset. The coefficient names come from
		/// FmmViewModel.DefaultCoeffList by position, and every address row gets the section's
		/// BaseAddr.
		/// </summary>
		public static void GetFmm(DeviceConfiguration.Config cfg, FmmViewModel fmm)
		{
			
			DeviceConfiguration.Sections.FmmAddrSection body = null;

			var section = cfg.GetSection("Fmm");
			if (section != null)
			{
				FmmAddrSection b = (section.Body as FmmAddrSection);
				if (b!=null)
				{
					body = b;
				}
			}

			if (body==null)
			{
				body = new FmmAddrSection(1);
			}

			fmm.IsEnabled = body.IsEnabled != 0;
			fmm.BaseAddr = body.BaseAddr;
			fmm.ByteOrderId = body.ByteOrder;
			fmm.CoeffList.Clear();
			for (int i = 0; i < body.CoeffList.Length; i++)
			{
				fmm.CoeffList.Add(new IdNameModel() { Name = FmmViewModel.DefaultCoeffList[i].Name, fval = body.CoeffList[i] });
			}
			fmm.AddrList.Clear();
			foreach (var item in body.FmmAddrs)
			{
				fmm.AddrList.Add(new FmmAddrViewModel() { BaseAddr = fmm.BaseAddr, AddrOffset = item.AddrOffset, DataId = item.DataId, DataTypeId = item.DataTypeId });
			}

		}
	}
}
