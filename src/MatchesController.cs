/*
 * Controls the matches screen. Start signs in if needed and then asks GameStateScript to refresh
 * invitations and matches. RefreshInvitationsMatchesGrid rebuilds the list from AllInvitations and
 * AllMatches, one button per entry, each wired back to GameStateScript. The screen's own buttons
 * also hand their work to GameStateScript.
 */
using System.Linq;
using GooglePlayGames.BasicApi.Multiplayer;
using UnityEngine;
using UnityEngine.UI;

public class MatchesController : BaseController
{
    private void Awake()
    {
        OnAwake();
    }

    void Start()
    {
        OnStart();
        if (Social.localUser.authenticated)
        {
            GameStateScript.Instance.RefreshListInvitationsMatches();
        }
        else
        {
            OpenPleaseWait();
            Social.localUser.Authenticate((bool success) =>
            {
                // The overlay closes whatever the result. Without a successful sign-in, no refresh
                // is requested.
                ClosePleaseWait();
                if (success)
                {
                    GameStateScript.Instance.RefreshListInvitationsMatches();
                }
            });
        }
    }

    void Update()
    {
        OnUpdate();
    }

    public void RefreshInvitationsMatchesGrid()
    {
        GameObject pnlMatchesList = GameObject.Find("pnlMatchesList");
        foreach (Transform child in pnlMatchesList.transform)
        {
            // Old items go before the new ones are added. Unity's Destroy takes effect at the end
            // of the frame.
            Destroy(child.gameObject);
        }

        GameObject pnlMatchItem = Resources.Load<GameObject>("Prefabs/pnlMatchItem");
        foreach (Invitation invitation in GameStateScript.Instance.AllInvitations)
        {
            // Each listener captures its own invitation.
            Invitation itemInvitation = invitation;
            Button item = AddMatchItem(pnlMatchesList, pnlMatchItem, invitation.InvitationId, invitation.Inviter.DisplayName, GameStateScript.Instance.GetText("lblInvitation"));
            item.onClick.AddListener(() =>
            {
                GameStateScript.Instance.oInvitation = itemInvitation;
                OpenAcceptDeclineInvitationPopup();
            });
        }
        foreach (TurnBasedMatch match in GameStateScript.Instance.AllMatches)
        {
            TurnBasedMatch itemMatch = match;
            // The opponent is the first participant who isn't this player. When there is none, the
            // automatch label is shown instead.
            Participant opponent = match.Participants.FirstOrDefault(p => p.ParticipantId != match.SelfParticipantId);
            string state = GameStateScript.Instance.GetText("lblCompleted");
            // Only active or automatching matches show whose turn it is. Every other status reads
            // as completed.
            if (match.Status == TurnBasedMatch.MatchStatus.Active || match.Status == TurnBasedMatch.MatchStatus.AutoMatching)
            {
                state = GameStateScript.Instance.GetText(match.TurnStatus == TurnBasedMatch.MatchTurnStatus.MyTurn ? "lblYourTurn" : "lblTheirTurn");
            }
            Button item = AddMatchItem(pnlMatchesList, pnlMatchItem, match.MatchId, opponent != null ? opponent.DisplayName : GameStateScript.Instance.GetText("lblAutomatch"), state);
            item.onClick.AddListener(() => GameStateScript.Instance.HandleMatch(itemMatch));
        }

        Vector2 size = pnlMatchesList.GetComponent<RectTransform>().sizeDelta;
        // Only the height changes, at 100 per entry: 3 invitations and 2 matches give 500.
        pnlMatchesList.GetComponent<RectTransform>().sizeDelta = new Vector2(size.x, (GameStateScript.Instance.AllInvitations.Count + GameStateScript.Instance.AllMatches.Count) * 100);
    }

    Button AddMatchItem(GameObject pnlMatchesList, GameObject pnlMatchItem, string itemName, string opponentName, string state)
    {
        GameObject item = Instantiate(pnlMatchItem, pnlMatchesList.transform, false);
        // Items are named by invitation or match id, so each can be told apart.
        item.name = itemName;
        // The first Text in the item is its caption, showing e.g. "Name - Your turn".
        item.GetComponentInChildren<Text>().text = opponentName + " - " + state;
        return item.GetComponent<Button>();
    }

    protected override void OnButtonClick(Button button)
    {
        base.OnButtonClick(button);

        switch (button.name)
        {
            case "btnQuickMatch":
                Debug.Log("Click Quick Match (Matches Screen)");
                GameStateScript.Instance.CreateQuickMatch();
                break;
            case "btnInviteFriend":
                Debug.Log("Click Invite Friend (Matches Screen)");
                GameStateScript.Instance.CreateWithInvitationScreen();
                break;
            case "btnInbox":
                Debug.Log("Click Inbox (Matches Screen)");
                GameStateScript.Instance.AcceptFromInbox();
                break;
            case "btnClearCompleted":
                Debug.Log("Click Clear Completed (Matches Screen)");
                GameStateScript.Instance.ClearCompletedMatches();
                break;
        }
    }
}
