/*
 * Defines the payloads exchanged with the group endpoints as [Serializable] classes with public
 * fields, the shape JsonUtility reads and writes. Each field name must match its JSON key exactly.
 * Identifiers and timestamps are kept as strings, and the request classes are filled from
 * Guid.ToString() before serialization.
 */
using System;

[Serializable]
public class DeleteGroupRequest
{
    public string groupId;
    public string ownerPlayerId;
}

[Serializable]
public class LeaveGroupRequest
{
    public string groupId;
    public string playerId;
}

[Serializable]
public class GroupActionResponse
{
    /// <summary>
    /// PostGroupAction treats the call as succeeded only when this is true, and shows message as
    /// the error text when it is not blank.
    /// </summary>
    public bool success;
    public bool pending;
    public bool groupDeleted;
    public string newOwnerName;
    public string message;
}

[Serializable]
public class RemoveGroupMemberRequest
{
    public string groupId;
    public string ownerPlayerId;
    public string memberPlayerId;
}

[Serializable]
public class JoinRequestListResponse
{
    /// <summary>
    /// Filled from the JSON array of the same name; GetJoinRequests passes the whole object to its
    /// callback without inspecting it.
    /// </summary>
    public JoinRequestDto[] requests;
}

[Serializable]
public class JoinRequestDto
{
    public string requestId;
    public string playerId;
    public string displayName;
    /// <summary>
    /// Kept as the server's text; nothing here parses it into a date.
    /// </summary>
    public string createdAt;
}

[Serializable]
public class JoinRequestActionRequest
{
    public string requestId;
    public string ownerPlayerId;
}

[Serializable]
public class SearchGroupResponse
{
    public string groupId;
    public string groupName;
    public string ownerPlayerId;
    public string ownerDisplayName;
}

[Serializable]
public class JoinGroupRequest
{
    public string groupId;
    public string playerId;
}

[Serializable]
public class JoinGroupResponse
{
    public string groupId;
    public string groupName;
    public string playerId;
    public string displayName;
}

[Serializable]
public class CreateGroupResponse
{
    public string groupId;
    public string groupName;
    public string ownerPlayerId;
}

[Serializable]
public class CreateGroupRequest
{
    public string ownerPlayerId;
    public string groupName;
}

[Serializable]
public class GroupListResponse
{
    /// <summary>
    /// Served by GetMyGroups, where each GroupDto carries the server's counts, unlike the ones
    /// CreateGroup and JoinGroup build locally with counters left at 0 or 1.
    /// </summary>
    public GroupDto[] groups;
    public int totalNotificationCount;
}

[Serializable]
public class GroupMemberPanelResponse
{
    public bool isOwner;
    public bool deletePending;
    public GroupMemberDto[] members;
    public JoinRequestDto[] requests;
}

[Serializable]
public class GroupMemberDto
{
    public string playerId;
    public string displayName;
    public string role;
    public string joinedAt;
}

[Serializable]
public class GroupDto
{
    public string id;
    public string name;
    public int memberCount;
    public int activeChallengeCount;
    public int activeMatchCount;
    public int pendingApprovalCount;
    public int notificationCount;
}
