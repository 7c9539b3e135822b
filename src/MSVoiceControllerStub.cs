/// <summary>
/// Holds private audio setting fields with default values; no code in this class reads or changes
/// them.
/// </summary>
public class MSVoiceControllerStub : UnityEngine.MonoBehaviour
{
	bool debugAudio;

	bool mute;
	bool equalize;

	bool isThreeDimensional = true;

	float equalizeSpeed = 1;
	float targetEqualizeVolume = 0.75f;
	float maxEqualization = 5;
	bool pttEnabled = true;
	int chunkSize = 640;
	float amplitudeThreshold = 0.18f;
}
