/*
 * Drives the hardware plugin server over its pipe the way a host application does. Each test opens
 * a fresh connection, usually calls Initialize with the camera's product, then issues method calls
 * and checks the return_code and JSON fields of each reply. Calls made before a successful
 * Initialize, or after a failed one, come back with 0xFF14, and a later Initialize replaces the
 * product context set up by an earlier one.
 */
using System.Text;
using System.Text.Json;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Tests;

// Each test is a host application on the real pipe: PipeServerV1 with TsmsHwPluginServerV1 on top, and the
// real SDK that sees the stand-in camera (see PluginServerFixture).
[Collection(PluginServerCollection.Name)]
public sealed class PluginServerTests(PluginServerFixture fixture) : IAsyncLifetime
{
    /// <summary>
    /// One 30-second budget covers the connect and every call a test makes through the client.
    /// </summary>
    private readonly CancellationTokenSource _timeout = new(TimeSpan.FromSeconds(30));
    private PluginClient _client = null!;

    /// <summary>
    /// Selector JSON naming the fixture's camera; for a device id X it reads {"hardware_id":"X"}.
    /// </summary>
    private string Camera => $"{{\"hardware_id\":\"{fixture.DeviceId}\"}}";

    /// <summary>
    /// Each test opens its own pipe connection, and the first test below relies on a new connection
    /// starting with no initialized context.
    /// </summary>
    public async Task InitializeAsync() => _client = await PluginClient.Connect(fixture.PipeName, _timeout.Token);

    public async Task DisposeAsync()
    {
        await _client.DisposeAsync();
        _timeout.Dispose();
    }

    /// <summary>
    /// Reads the numeric return_code that each reply carries at its top level.
    /// </summary>
    private static int Code(JsonElement response) => response.GetProperty("return_code").GetInt32();

    // Initialize(version, manifestPath, manifestData, reinitialize, previousClientId[, products]); a null product
    // list leaves the optional last argument off.
    private Task<JsonElement> Initialize(string? products, string? manifest = null) =>
        products is null
            ? _client.Call("Initialize", "1.0", "manifest.json", manifest, "FALSE", null)
            : _client.Call("Initialize", "1.0", "manifest.json", manifest, "FALSE", null, products);

    /// <summary>
    /// Initializes with the camera's own product, so the camera is in scope for the calls that
    /// follow.
    /// </summary>
    private Task<JsonElement> Initialize() => Initialize(fixture.Product);

    [Fact]
    public async Task Calls_before_Initialize_are_refused_with_invalid_state()
    {
        // 0xFF14 is the invalid-state code that this test's name describes.
        Assert.Equal(0xFF14, Code(await _client.Call("GetAccessories")));
    }

    [Fact]
    public async Task Unknown_method_is_not_implemented()
    {
        await Initialize();
        // 0xFF27 is the not-implemented answer to an unrecognized method name.
        Assert.Equal(0xFF27, Code(await _client.Call("Bogus", "x")));
    }

    [Fact]
    public async Task Initialize_with_a_product_list_then_GetAccessories_lists_the_camera()
    {
        Assert.Equal(0, Code(await Initialize()));

        var accessories = (await _client.Call("GetAccessories")).GetProperty("accessories");
        var camera = Assert.Single(accessories.EnumerateArray());
        Assert.Equal(fixture.DeviceId, camera.GetProperty("hardware_id").GetString());
        Assert.Equal(fixture.Serial, camera.GetProperty("serial_number").GetString());
        Assert.Equal(fixture.VendorId, camera.GetProperty("device_vendor_id").GetString());
        Assert.Equal(fixture.ProductId, camera.GetProperty("device_product_id").GetString());
        // Status 0x1100 is the same value that GetStatus reports below for the attached camera.
        Assert.Equal(0x1100, camera.GetProperty("status").GetInt32());
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task Initialize_with_a_manifest_as_json_or_token_takes_its_products(bool asToken)
    {
        // The product string holds one backslash, which JSON needs doubled; with no product list
        // argument, Initialize has to take its products from this manifest.
        var manifest = $"{{\"manifest_version\":\"1\",\"products\":\"{fixture.Product.Replace("\\", "\\\\")}\"}}";
        if (asToken)
            manifest = $"{Base64Url("{\"alg\":\"none\",\"typ\":\"JWT\"}")}.{Base64Url(manifest)}.";

        Assert.Equal(0, Code(await Initialize(null, manifest)));
        Assert.Single((await _client.Call("GetAccessories")).GetProperty("accessories").EnumerateArray());
    }

    [Theory]
    [InlineData(null, 0xFF25)]
    [InlineData("USB\\VID_2BD9&PID_A031,garbage", 0xFF26)]
    [InlineData("USB\\VID_0001&PID_0001", 0xFF26)]
    public async Task Initialize_without_a_usable_product_list_is_refused(string? products, int expected)
    {
        // With no product list and no manifest the code is 0xFF25; a list with an unparsable
        // entry, or one naming only an unknown product, gives 0xFF26; in every case the connection
        // stays uninitialized.
        Assert.Equal(expected, Code(await Initialize(products)));
        Assert.Equal(0xFF14, Code(await _client.Call("GetAccessories")));
    }

    [Fact]
    public async Task A_second_Initialize_replaces_the_first_context()
    {
        // Another known product initializes successfully but puts no accessory in scope.
        Assert.Equal(0, Code(await Initialize(fixture.OtherProduct)));
        Assert.Empty((await _client.Call("GetAccessories")).GetProperty("accessories").EnumerateArray());

        Assert.Equal(0, Code(await Initialize()));
        Assert.Single((await _client.Call("GetAccessories")).GetProperty("accessories").EnumerateArray());
    }

    [Fact]
    public async Task GetStatus_reports_the_camera_attached_and_an_unknown_id_not_attached()
    {
        await Initialize();

        // A null argument asks for the status of every device in scope.
        var all = Assert.Single((await _client.Call("GetStatus", (string?)null)).GetProperty("accessories").EnumerateArray());
        Assert.Equal((fixture.DeviceId, 0x1100), (all.GetProperty("hardware_id").GetString(), all.GetProperty("value").GetInt32()));
        var missing = Assert.Single((await _client.Call("GetStatus", "{\"hardware_id\":\"nope\"}")).GetProperty("accessories").EnumerateArray());
        // An unknown hardware id is still answered, with value 0 rather than an error.
        Assert.Equal(0, missing.GetProperty("value").GetInt32());
    }

    [Fact]
    public async Task GetFunctions_lists_what_the_camera_supports()
    {
        await Initialize();

        var accessory = Assert.Single((await _client.Call("GetFunctions", Camera)).GetProperty("accessories").EnumerateArray());
        var functions = accessory.GetProperty("functions").EnumerateArray().Select(f => f.GetString()).ToList();
        // GetDeviceTopology is listed first, ahead of the camera's own functions.
        Assert.Equal("GetDeviceTopology", functions[0]);
        Assert.Contains("SetBrightness", functions);
        Assert.Contains("GetPTZ", functions);
    }

    [Fact]
    public async Task ExecuteFunction_sets_and_gets_a_value()
    {
        await Initialize();

        // Set functions take their argument as param.value, and the reply wraps its result in
        // responses[0].response.
        var set = await _client.Call("ExecuteFunction", "SetBrightness", "{\"param\":{\"value\":20}}", Camera);
        Assert.Equal(0, Code(set));
        Assert.True(Response(set).GetProperty("success").GetBoolean());

        // Get functions take no parameter, hence the null.
        var get = await _client.Call("ExecuteFunction", "GetBrightness", null, Camera);
        Assert.Equal(20, Response(get).GetInt32());
    }

    [Fact]
    public async Task A_set_the_camera_refuses_fails_and_appears_in_GetError()
    {
        await Initialize();

        // The camera refuses a brightness of 5000, and the nonzero code returned must be the one
        // that GetError then records for this device.
        var refused = Code(await _client.Call("ExecuteFunction", "SetBrightness", "{\"param\":{\"value\":5000}}", Camera));
        Assert.NotEqual(0, refused);

        var error = Assert.Single((await _client.Call("GetError", Camera)).GetProperty("errors").EnumerateArray());
        Assert.Equal(fixture.DeviceId, error.GetProperty("hardware_id").GetString());
        Assert.Equal(refused, error.GetProperty("errorcode").GetInt32());
    }

    [Fact]
    public async Task ExecuteFunction_on_an_unknown_device_is_not_found()
    {
        await Initialize();
        // 0xFF31 answers a hardware id the SDK does not know.
        Assert.Equal(0xFF31, Code(await _client.Call("ExecuteFunction", "SetBrightness", "{\"param\":{\"value\":0}}", "{\"hardware_id\":\"nope\"}")));
    }

    [Fact]
    public async Task GetMetadata_lists_each_setting_with_its_current_value()
    {
        await Initialize();
        // Setting saturation first keeps the current_value check independent of whatever earlier
        // tests left on the shared camera.
        await _client.Call("ExecuteFunction", "SetSaturation", "{\"param\":{\"value\":-15}}", Camera);

        var accessory = Assert.Single((await _client.Call("GetMetadata", Camera)).GetProperty("accessories").EnumerateArray());
        var settings = accessory.GetProperty("settings").EnumerateArray().ToList();
        Assert.Equal("GetDeviceTopology", settings[0].GetProperty("feature_name").GetString());
        var saturation = settings.Single(s => s.GetProperty("feature_name").GetString() == "SetSaturation");
        Assert.Equal(-15, saturation.GetProperty("param")[0].GetProperty("current_value").GetInt32());
    }

    [Fact]
    public async Task BulkUpdate_applies_every_setting()
    {
        await Initialize();

        var settings = "{\"settings\":[{\"function\":\"SetBrightness\",\"param\":[{\"name\":\"value\",\"value\":-10}]}," +
                       "{\"function\":\"SetSaturation\",\"param\":[{\"name\":\"value\",\"value\":25}]}]}";
        // The arguments are the device selector, the settings list and the update mode, in that
        // order.
        Assert.Equal(0, Code(await _client.Call("BulkUpdate", Camera, settings, "{\"update_mode\":\"runtime\"}")));

        Assert.Equal(-10, Response(await _client.Call("ExecuteFunction", "GetBrightness", null, Camera)).GetInt32());
        Assert.Equal(25, Response(await _client.Call("ExecuteFunction", "GetSaturation", null, Camera)).GetInt32());
    }

    [Fact]
    public async Task Reset_returns_the_settings_to_their_defaults()
    {
        await Initialize();
        await _client.Call("ExecuteFunction", "SetBrightness", "{\"param\":{\"value\":30}}", Camera);

        Assert.Equal(0, Code(await _client.Call("Reset", Camera)));
        // After Reset, the brightness that was set to 30 reads back as 0.
        Assert.Equal(0, Response(await _client.Call("ExecuteFunction", "GetBrightness", null, Camera)).GetInt32());
    }

    [Theory]
    [InlineData("PowerOn")]
    [InlineData("PowerOff")]
    public async Task Power_answers_for_the_camera_and_refuses_an_unknown_one(string method)
    {
        await Initialize();

        // Power calls answer per device in return_codes, while an unknown id fails the whole call
        // with 0xFF31.
        var code = Assert.Single((await _client.Call(method, Camera)).GetProperty("return_codes").EnumerateArray());
        Assert.Equal((fixture.DeviceId, 0), (code.GetProperty("hardware_id").GetString(), code.GetProperty("return_code").GetInt32()));
        Assert.Equal(0xFF31, Code(await _client.Call(method, "{\"hardware_id\":\"nope\"}")));
    }

    [Fact]
    public async Task GetEvents_lists_the_camera()
    {
        await Initialize();

        var accessory = Assert.Single((await _client.Call("GetEvents", (string?)null)).GetProperty("accessories").EnumerateArray());
        Assert.Equal(fixture.DeviceId, accessory.GetProperty("hardware_id").GetString());
    }

    /// <summary>
    /// Unwraps the single response of an ExecuteFunction reply.
    /// </summary>
    private static JsonElement Response(JsonElement executeFunction) =>
        Assert.Single(executeFunction.GetProperty("responses").EnumerateArray()).GetProperty("response");

    /// <summary>
    /// Base64url as token segments use it: the padding is removed, and '+' and '/' become '-' and
    /// '_'.
    /// </summary>
    private static string Base64Url(string text) =>
        Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
}
