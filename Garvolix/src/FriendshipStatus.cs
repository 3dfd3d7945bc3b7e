/// <summary>
/// Friendship states; NotFriends is 0, then RequestSent, RequestReceived, Friends take 1–3.
/// </summary>
public enum FriendshipStatus
{
    NotFriends = 0,
    RequestSent,
    RequestReceived,
    Friends
}
