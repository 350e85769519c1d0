/*
 * Three recording effect modes, with None as a fourth value.
 */
namespace ElmeZa.UI.EffectControls.RecordingEffect
{
    public enum RecordingEffectMode
    {
        AINR,
        Compressor,
        LDR,
        None
    }
}
