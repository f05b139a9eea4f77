// Stand-in for Tumbleweed, the flexible-logic editor the IRIS-DIN page shows in its FL tab: only the
// members ConfigHelper and the page call. The project holds what the program gives it; the editor
// page shows the project it was given and hands it back unchanged (no diagrams are drawn or
// compiled here).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;

namespace Tumbleweed.Models
{
    public class Project
    {
        public class Signal
        {
            public uint ID;
            public string Name;
        }

        public class AlgorithmBinaryOutputSignal : Signal { }
        public class AlgorithmAnalogOutputSignal : Signal { }
        public class DeviceAnalogInputSignal : Signal { }
        public class DeviceBinaryInputSignal : Signal { }

        public string DeviceName;
        public int MaxDiagramSize;
        public int MaxBytecodeSize;
        public int MaxNumberOfAnalogOutputSignals;
        public int MaxNumberOfBinaryOutputSignals;
        public int MaxTotalNumberOfFunctionalElements;
        public int MaxNumberOfFunctionalElementsPerSheet;
        public int DeviceCycleMs;
        // A project with no program holds none (empty, as the state poll's image read expects).
        public byte[] Diagram = new byte[0];
        public byte[] Bytecode = new byte[0];
        public List<AlgorithmBinaryOutputSignal> AlgorithmBinaryOutputSignals;
        public List<AlgorithmAnalogOutputSignal> AlgorithmAnalogOutputSignals;
        public List<DeviceAnalogInputSignal> DeviceAnalogInputSignals;
        public List<DeviceBinaryInputSignal> DeviceBinaryInputSignals;
    }

    /// <summary>The algorithm image the device runs, as last read from it.</summary>
    public class AlgorithmState
    {
        public byte[] BytecodeData;
        public DateTime Timestamp;
    }
}

namespace Tumbleweed.Controls
{
    using Tumbleweed.Models;

    public class ProjectEditor : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public Project Project { get; private set; }
        public AlgorithmState AlgorithmState { get; private set; }
        public bool HasUnsavedChanges { get; private set; }

        public void OpenProject(Project project)
        {
            Project = project;
            HasUnsavedChanges = false;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Project)));
        }

        public void UpdateAlgorithmState(AlgorithmState state)
        {
            AlgorithmState = state;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AlgorithmState)));
        }

        /// <summary>The project as it is to be saved: the one opened, as nothing edits it here.</summary>
        public Project PrepareProjectForSaving(bool ignoreErrors)
        {
            return Project;
        }
    }

    public class ProjectEditorPage : Page
    {
        public ProjectEditor Editor { get; } = new ProjectEditor();

        public ProjectEditorPage()
        {
            var text = new TextBlock { Margin = new System.Windows.Thickness(8) };
            Content = text;
            Editor.PropertyChanged += (s, e) => text.Text = Editor.Project == null ? "" :
                $"{Editor.Project.DeviceName}: {Editor.Project.Bytecode?.Length ?? 0} B, {Editor.Project.AlgorithmBinaryOutputSignals?.Count ?? 0} + {Editor.Project.AlgorithmAnalogOutputSignals?.Count ?? 0} outputs";
        }
    }
}
