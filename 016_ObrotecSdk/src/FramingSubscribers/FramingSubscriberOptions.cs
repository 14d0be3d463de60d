/*
 * Declares an empty, parameterless options record for framing subscribers.
 */
using Obrotec.Sdk.Models;

namespace Obrotec.Sdk.FramingSubscribers
{
    public record FramingSubscriberOptions();
}
