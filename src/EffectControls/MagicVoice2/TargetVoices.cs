/*
 * Plain data holders: a root object carrying a list of target voice entries, each described by
 * four string properties.
 */
using System.Collections.Generic;

namespace ElmeZa.UI.EffectControls.MagicVoice2
{
	internal class Root
	{
		public List<TargetVoice> TargetVoices { get; set; }
	}

	internal class TargetVoice
	{
		public string fileName { get; set; }
		public string targetName { get; set; }
		public string friendlyName { get; set; }
		public string gender { get; set; }
	}
}
