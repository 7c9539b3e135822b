/*
 * Platform API enums, each member tagged with an uppercase string through System.ComponentModel's
 * Description attribute. Where Unknown is listed first, it is also the default zero value. In
 * KeyValuePairType, LeaderboardFilterType, LeaderboardStartAt, MatchmakingCriterionImportance and
 * SendPolicy, Unknown comes last, so their default is the first member listed.
 */
using System.ComponentModel;

namespace Oculus.Platform
{
    public enum AchievementType
    {
        [Description("UNKNOWN")]
        Unknown,
        [Description("SIMPLE")]
        Simple,
        [Description("BITFIELD")]
        Bitfield,
        [Description("COUNT")]
        Count
    }

    public enum CloudStorageUpdateStatus
    {
        [Description("UNKNOWN")]
        Unknown,
        [Description("OK")]
        Ok,
        /// <summary>
        /// Multi-word members map to underscore-separated strings, as BetterVersionStored does to
        /// BETTER_VERSION_STORED.
        /// </summary>
        [Description("BETTER_VERSION_STORED")]
        BetterVersionStored,
        [Description("MANUAL_MERGE_REQUIRED")]
        ManualMergeRequired
    }

    public enum KeyValuePairType
    {
        [Description("STRING")]
        String,
        /// <summary>
        /// Member name Int and its string form INTEGER differ, unlike the other members here.
        /// </summary>
        [Description("INTEGER")]
        Int,
        [Description("DOUBLE")]
        Double,
        [Description("UNKNOWN")]
        Unknown
    }

    public enum LaunchType
    {
        [Description("UNKNOWN")]
        Unknown,
        [Description("NORMAL")]
        Normal,
        [Description("INVITE")]
        Invite,
        [Description("COORDINATED")]
        Coordinated,
        [Description("DEEPLINK")]
        Deeplink
    }

    public enum LeaderboardFilterType
    {
        [Description("NONE")]
        None,
        [Description("FRIENDS")]
        Friends,
        [Description("UNKNOWN")]
        Unknown
    }

    /// <summary>
    /// Top is the zero value, so an unset field of this type reads as Top.
    /// </summary>
    public enum LeaderboardStartAt
    {
        [Description("TOP")]
        Top,
        [Description("CENTERED_ON_VIEWER")]
        CenteredOnViewer,
        [Description("CENTERED_ON_VIEWER_OR_TOP")]
        CenteredOnViewerOrTop,
        [Description("UNKNOWN")]
        Unknown
    }

    /// <summary>
    /// Values run from Required at 0 through Low at 3, with Unknown at 4. An unset field reads as
    /// Required.
    /// </summary>
    public enum MatchmakingCriterionImportance
    {
        [Description("REQUIRED")]
        Required,
        [Description("HIGH")]
        High,
        [Description("MEDIUM")]
        Medium,
        [Description("LOW")]
        Low,
        [Description("UNKNOWN")]
        Unknown
    }

    public enum MatchmakingStatApproach
    {
        [Description("UNKNOWN")]
        Unknown,
        [Description("TRAILING")]
        Trailing,
        [Description("SWINGY")]
        Swingy
    }

    public enum PeerConnectionState
    {
        [Description("UNKNOWN")]
        Unknown,
        [Description("CONNECTED")]
        Connected,
        [Description("TIMEOUT")]
        Timeout,
        [Description("CLOSED")]
        Closed
    }

    public enum PermissionGrantStatus
    {
        [Description("UNKNOWN")]
        Unknown,
        [Description("GRANTED")]
        Granted,
        [Description("DENIED")]
        Denied,
        [Description("BLOCKED")]
        Blocked
    }

    public enum PermissionType
    {
        [Description("UNKNOWN")]
        Unknown,
        [Description("MICROPHONE")]
        Microphone,
        [Description("WRITE_EXTERNAL_STORAGE")]
        WriteExternalStorage
    }

    public enum RoomMembershipLockStatus
    {
        [Description("UNKNOWN")]
        Unknown,
        [Description("LOCK")]
        Lock,
        [Description("UNLOCK")]
        Unlock
    }

    public enum RoomType
    {
        [Description("UNKNOWN")]
        Unknown,
        [Description("MATCHMAKING")]
        Matchmaking,
        [Description("MODERATED")]
        Moderated,
        [Description("PRIVATE")]
        Private,
        [Description("SOLO")]
        Solo
    }

    /// <summary>
    /// Unreliable is the zero value, so an unset SendPolicy holds Unreliable.
    /// </summary>
    public enum SendPolicy
    {
        [Description("UNRELIABLE")]
        Unreliable,
        [Description("RELIABLE")]
        Reliable,
        [Description("UNKNOWN")]
        Unknown
    }
}
