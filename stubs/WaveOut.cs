// Stand-in for NAudio.Wave.WaveOut from the NAudio.WinForms package, which the package registry
// does not serve. SoundRecorder uses it only as an IWavePlayer (Init, Play, Stop, Dispose), so it
// hands all of that on to NAudio's WaveOutEvent, which plays through the same winmm waveOut API.
namespace NAudio.Wave
{
    public class WaveOut : WaveOutEvent
    {
    }
}
