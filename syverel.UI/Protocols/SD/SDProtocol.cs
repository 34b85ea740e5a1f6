using System;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;

namespace syverel.UI.Protocols.SD
{
    /// <summary>
    /// The probe's protocol: the measurement frame is read from the result characteristic of the
    /// probe's service. A full frame has 70 bytes or more: bit 1 of byte 5 marks it invalid, bytes
    /// 28 to 68 hold the readings plus 55, and byte 67 the final score plus 55.
    /// </summary>
    public static class SDProtocol
    {
        public static readonly Guid ServiceId = Guid.Parse("0000fff0-0000-1000-8000-00805f9b34fb");
        public static readonly Guid ResultCharacteristicId = Guid.Parse("0000fff1-0000-1000-8000-00805f9b34fb");

        public const int FrameLength = 70;
        public const int Offset = 55;

        public static async Task<byte[]> ReadFrameAsync(IDevice device)
        {
            var service = await device.GetServiceAsync(ServiceId)
                ?? throw new InvalidOperationException("The probe has no measurement service.");
            var characteristic = await service.GetCharacteristicAsync(ResultCharacteristicId)
                ?? throw new InvalidOperationException("The probe has no result characteristic.");
            return await characteristic.ReadAsync();
        }

        /// <summary>
        /// The final score, or 0 for a frame too short to hold one.
        /// </summary>
        public static int FinalScore(byte[] frame)
        {
            return frame.Length >= FrameLength ? frame[67] - Offset : 0;
        }
    }
}
