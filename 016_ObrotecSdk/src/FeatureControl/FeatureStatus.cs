/*
 * A feature's availability; by default unavailable with reason None.
 */
namespace Obrotec.Sdk.FeatureControl;

public record FeatureStatus(
    bool Available = false,
    FeatureUnavailableReason Reason = FeatureUnavailableReason.None
);
