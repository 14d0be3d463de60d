using MessagePack;

namespace Obrotec.Device.Client.Usb.Models
{
    /// <summary>
    /// A prediction.
    /// </summary>
    [MessagePackObject]
    public record Prediction
    {
        /// <summary>
        /// Private id
        /// </summary>
        [Key("id")]
        public uint Id { get; set; }

        /// <summary>
        /// Class label
        /// </summary>
        [Key("label")]
        public string Label { get; set; } = "";

        /// <summary>
        /// Confidence of the prediction in range of [0; 1]
        /// </summary>
        [Key("confidence")]
        public double Confidence { get; set; }

        /// <summary>
        /// Bounding box in DNN frame coordinates.
        /// </summary>
        [Key("bbox")]
        public Bbox Bbox { get; set; }
    }
}
