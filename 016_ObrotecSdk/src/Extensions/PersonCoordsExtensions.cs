/*
 * Converts camera protobuf person coordinates into SDK framing-zone detection results, one per
 * entry, keeping their order.
 */
using Google.Protobuf.Collections;
using Obrotec.Sdk.Models;
using System.Collections.Generic;
using System.Linq;

namespace Obrotec.Sdk.Extensions
{
    internal static class PersonCoordsExtensions
    {
        public static IList<FramingZonePersonDetectionResult> ToFramingZonePersonDetectionResultList(this RepeatedField<Obrotec.CameraProto.PersonCoords> personCoords)
        {
            // ToList copies eagerly, so the result stays unaffected by later changes to the
            // repeated field.
            return personCoords.Select(pc => new FramingZonePersonDetectionResult((uint)pc.Id, pc.X, pc.Y, pc.IsInside)).ToList();
        }
    }
}
