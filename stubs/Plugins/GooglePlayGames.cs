// Stand-in for the Google Play Games plug-in: the Invitation type that the game's InvitationReceivedDelegate names.
namespace GooglePlayGames.BasicApi.Multiplayer
{
    public class Invitation
    {
    }
}
