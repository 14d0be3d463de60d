namespace Microsoft.Extensions.DependencyInjection;

/// <summary>
/// Represents a type that can configure <see cref="UsbDeviceMonitor"/> on SDK level
/// </summary>
public class UsbDeviceMonitorBuilder
{
    /// <summary>
    /// Services
    /// </summary>
    public IServiceCollection Services { get; }

    /// <summary>
    /// SDK Builder to configure the SDK
    /// </summary>
    public SdkBuilder SdkBuilder { get; }

    /// <summary>
    /// Creates a new instance of <see cref="UsbDeviceMonitorBuilder"/> class.
    /// </summary>
    /// <param name="sdkBuilder">SDK Builder to configure the SDK</param>
    public UsbDeviceMonitorBuilder(SdkBuilder sdkBuilder)
    {
        // A null sdkBuilder is not rejected here; the next line dereferences it and throws.
        SdkBuilder = sdkBuilder;
        // Services is read once here, so it is the same collection the SDK builder held at
        // construction; registrations made through either builder go into one shared collection.
        Services = sdkBuilder.Services;
    }
}
