// Stand-in for the Oculus Avatar SDK's part types: local driver, touch controller and hand (plain components), asset, material state.
// OvrAvatarAsset and ovrAvatarMaterialState are only named by OvrAvatarSDK.cs. The local driver adds nothing: a host
// poses the avatar's object and its hands directly, and OvrAvatar records that pose.
using UnityEngine;

public class OvrAvatarLocalDriver : MonoBehaviour
{
}

public class OvrAvatarTouchController : MonoBehaviour
{
}

public class OvrAvatarHand : MonoBehaviour
{
}

public class OvrAvatarAsset
{
}

public struct ovrAvatarMaterialState
{
}
