/*
 * Holds one friend entry and turns a friendship status code string into the FriendshipStatus enum.
 */
using CodeStage.AntiCheat.ObscuredTypes;

public class Friend {
    public enum FriendshipStatus {
        Accepted,
        Refused,
        Sent,
        Pending
    }

    public ObscuredString _userId;
    public ObscuredString _fbId;
    public ObscuredString _fbName;
    public ObscuredString _fbSurname;
    public ObscuredString _country;
    public ObscuredInt _level;
    public ObscuredBool _linked;
    public FriendshipStatus _friendshipStatus;

    public Friend (ObscuredString userId, ObscuredString fbId,
        ObscuredString fbName, ObscuredString fbSurname,
        ObscuredString country, ObscuredInt level,
        ObscuredBool linked, ObscuredString friendshipStatus) {
            _userId = userId;
            _fbId = fbId;
            _fbName = fbName;
            _fbSurname = fbSurname;
            _country = country;
            _level = level;
            _linked = linked;

            // Maps -1 to Sent, 0 to Pending, 1 to Accepted and -2 to Refused; any other string
            // leaves the field at its default, Accepted, the enum's first member.
            switch ((string)friendshipStatus) {
                case("-1"):
                    _friendshipStatus = Friend.FriendshipStatus.Sent;
                break;

                case("0"):
                    _friendshipStatus = Friend.FriendshipStatus.Pending;
                break;

                case("1"):
                    _friendshipStatus = Friend.FriendshipStatus.Accepted;
                break;

                case("-2"):
                    _friendshipStatus = Friend.FriendshipStatus.Refused;
                break;
            }
        }
}
