using Obrotec.Device.Client.Usb.Models;

namespace Obrotec.Sdk.FramingSubscribers;

/// <summary>
/// Two framings are the same when they frame the same box.
/// </summary>
internal sealed class FramingComparer : IEqualityComparer<Framing>
{
    public bool Equals(Framing? x, Framing? y) => ReferenceEquals(x, y) || (x is not null && y is not null && Equals(x.Bbox, y.Bbox));

    public int GetHashCode(Framing obj) => obj.Bbox?.GetHashCode() ?? 0;
}

/// <summary>
/// Two gallery-view framings are the same when they frame the same boxes in the same order.
/// </summary>
internal sealed class GalleryViewFramingComparer : IEqualityComparer<GalleryViewFramings>
{
    public bool Equals(GalleryViewFramings? x, GalleryViewFramings? y) => ReferenceEquals(x, y)
        || (x is not null && y is not null && (x.Bboxes ?? []).SequenceEqual(y.Bboxes ?? []));

    public int GetHashCode(GalleryViewFramings obj) => obj.Bboxes?.Length ?? 0;
}
