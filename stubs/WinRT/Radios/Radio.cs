// Stands in for Windows.Devices.Radios.Radio (WinRT). This machine has no radios.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Windows.Devices.Radios
{
    public class Radio
    {
        public RadioKind Kind { get; private set; }

        public RadioState State { get; private set; }

        public static Task<IReadOnlyList<Radio>> GetRadiosAsync()
        {
            // Always no radios here; WinRT lists the machine's radios.
            return Task.FromResult<IReadOnlyList<Radio>>(new Radio[0]);
        }

        public Task SetStateAsync(RadioState value)
        {
            State = value;
            return Task.CompletedTask;
        }
    }
}
