/*
 * Managed mirrors of native avatar SDK structs, enums and callbacks, shaped for interop
 * marshaling. Fixed-size inline arrays use MarshalAs ByValArray with a SizeConst, and native
 * addresses stay as IntPtr. Flag enums are built from single-bit shifts so that masks combine with
 * bitwise OR. Every non-flag enum ends with a Count member equal to the number of values before
 * it, for example 3 in ovrAvatarRenderPartType.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public struct ovrAvatarMeshVertex
{
    /// <summary>
    /// C# structs default to sequential layout, so field order must follow the native struct;
    /// moving one field shifts every later offset.
    /// </summary>
    public float x, y, z;
    public float nx, ny, nz;
    public float tx, ty, tz, tw;
    public float u, v;
    /// <summary>
    /// Marshaled as a fixed inline block of four bytes, not as a pointer.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
    public byte[] blendIndices;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
    public float[] blendWeights;
}

public enum ovrAvatarMessageType
{
    AvatarSpecification,
    AssetLoaded,
    Count,
}

public enum ovrAvatarRenderPartType
{
    SkinnedMeshRender,
    SkinnedMeshRenderPBS,
    ProjectorRender,
    Count,
}

public enum ovrAvatarHandGesture
{
    Default,
    GripSphere,
    GripCube,
    Count,
}

[Flags]
public enum ovrAvatarButton
{
    /// <summary>
    /// Values are 1, 2, 4 and 8, so One | Joystick is 9.
    /// </summary>
    One = 1 << 0,
    Two = 1 << 1,
    Three = 1 << 2,
    Joystick = 1 << 3,
}

[Flags]
public enum ovrAvatarTouch
{
    One = 1 << 0,
    Two = 1 << 1,
    Joystick = 1 << 2,
    ThumbRest = 1 << 3,
    Index = 1 << 4,
    /// <summary>
    /// No member uses bit 5 (32): Index is 16, Pointing jumps to 64, and ThumbUp is 128.
    /// </summary>
    Pointing = 1 << 6,
    ThumbUp = 1 << 7,
}

[Flags]
public enum ovrAvatarCapabilities
{
    Body = 1 << 0,
    Hands = 1 << 1,
    Base = 1 << 2,
    /// <summary>
    /// All is -1, with every bit set, so All &amp; Hands equals Hands for each member.
    /// </summary>
    All = -1,
}

public struct ovrAvatarTransform
{
    public Vector3 position;
    public Quaternion orientation;
    public Vector3 scale;
}

public enum ovrAvatarAssetType
{
    Mesh,
    Texture,
    Pose,
    Material,
    Count,
};

public enum ovrAvatarMaterialLayerBlendMode
{
    Add,
    Multiply,
    Count,
};

public enum ovrAvatarMaterialLayerSampleMode
{
    Color,
    Texture,
    TextureSingleChannel,
    Parallax,
    Count,
};

public enum ovrAvatarMaterialMaskType
{
    None,
    Positional,
    ViewReflection,
    Fresnel,
    Pulse,
    Count,
};

public enum ovrAvatarTextureFormat
{
    RGB24,
    DXT1,
    DXT5,
    ASTC_RGB_6x6,
    Count,
};
public struct ovrAvatarMeshAssetData
{
    public UInt32 vertexCount;
    /// <summary>
    /// The marshaler does not dereference IntPtr fields; reading the data behind them takes
    /// explicit Marshal calls.
    /// </summary>
    public IntPtr vertexBuffer;
    public UInt32 indexCount;
    public IntPtr indexBuffer;
    public ovrAvatarSkinnedMeshPose skinnedBindPose;
}

public struct ovrAvatarTextureAssetData
{
    public ovrAvatarTextureFormat format;
    public UInt32 sizeX;
    public UInt32 sizeY;
    public UInt32 mipCount;
    public UInt64 textureDataSize;
    public IntPtr textureData;
}

[Flags]
public enum ovrAvatarVisibilityFlags
{
    /// <summary>
    /// Bits combine as needed: FirstPerson | ThirdPerson is 3.
    /// </summary>
    FirstPerson = 1 << 0,
    ThirdPerson = 1 << 1,
    SelfOccluding = 1 << 2,
}

public struct ovrAvatarSkinnedMeshPose
{
    /// <summary>
    /// Each array below is always marshaled as 64 inline entries, whatever value jointCount holds.
    /// </summary>
    public UInt32 jointCount;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
    public ovrAvatarTransform[] jointTransform;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
    public int[] jointParents;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
    public IntPtr[] jointNames;
}

public struct ovrAvatarRenderPart_SkinnedMeshRender
{
    public ovrAvatarTransform localTransform;
    /// <summary>
    /// Holds a combination of ovrAvatarVisibilityFlags bits.
    /// </summary>
    public ovrAvatarVisibilityFlags visibilityMask;
    public UInt64 meshAssetID;
    public ovrAvatarMaterialState materialState;
    public ovrAvatarSkinnedMeshPose skinnedPose;
}

public struct ovrAvatarRenderPart_SkinnedMeshRenderPBS
{
    public ovrAvatarTransform localTransform;
    public ovrAvatarVisibilityFlags visibilityMask;
    public UInt64 meshAssetID;
    public UInt64 albedoTextureAssetID;
    public UInt64 surfaceTextureAssetID;
    public ovrAvatarSkinnedMeshPose skinnedPose;
}

public struct ovrAvatarRenderPart_ProjectorRender
{
    public ovrAvatarTransform localTransform;
    public UInt32 componentIndex;
    public UInt32 renderPartIndex;
    public ovrAvatarMaterialState materialState;
};

public struct ovrAvatarBaseComponent
{
    public Vector3 basePosition;

    public IntPtr renderComponent;
}

public struct ovrAvatarBodyComponent
{
    public ovrAvatarTransform leftEyeTransform;
    public ovrAvatarTransform rightEyeTransform;
    public ovrAvatarTransform centerEyeTransform;

    public IntPtr renderComponent;
}
public struct ovrAvatarControllerComponent
{
    public ovrAvatarHandInputState inputState;
    public IntPtr renderComponent;
}

public struct ovrAvatarHandComponent
{
    public ovrAvatarHandInputState inputState;
    public IntPtr renderComponent;
}

public struct ovrAvatarHandInputState
{
    public ovrAvatarTransform transform;

    public ovrAvatarButton buttonMask;

    public ovrAvatarTouch touchMask;

    public float joystickX;

    public float joystickY;

    public float indexTrigger;

    public float handTrigger;

    /// <summary>
    /// Marshaled as one byte, because the default struct marshaling for bool is a four-byte Win32
    /// BOOL.
    /// </summary>
    [MarshalAs(UnmanagedType.I1)]
    public bool isActive;

};

public struct ovrAvatarComponent
{
    public ovrAvatarTransform transform;

    public UInt32 renderPartCount;

    public IntPtr renderParts;

    /// <summary>
    /// LPStr marshals as a pointer to a null-terminated ANSI string, converted to a managed string
    /// when read.
    /// </summary>
    [MarshalAs(UnmanagedType.LPStr)]
    public string name;

};


public struct ovrAvatarMessage_AvatarSpecification
{
    public IntPtr avatarSpec;

    public UInt64 oculusUserID;

};

public struct ovrAvatarMessage_AssetLoaded
{
    public UInt64 assetID;
    public IntPtr asset;
};

public delegate void specificationCallback(IntPtr specification);
/// <summary>
/// Unlike specificationCallback, which receives a raw native pointer, this callback receives a
/// managed OvrAvatarAsset.
/// </summary>
public delegate void assetLoadedCallback(OvrAvatarAsset asset);
