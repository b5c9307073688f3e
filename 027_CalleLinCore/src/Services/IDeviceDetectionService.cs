/*
 * Synchronous contract returning the devices currently detected as connected, as a read-only list.
 */
namespace CalleLin.Core.Services;

public interface IDeviceDetectionService
{
    IReadOnlyList<DetectedDevice> DetectConnectedDevices();
}
