/*
 * Pairs an untyped contact object with a boolean feature flag.
 */
namespace UnpackMonitor.Domain.FeatureBug {
	internal class ContactHolder {
		public object Contact { get; set; }
		public bool Feature { get; set; }
	}
}
