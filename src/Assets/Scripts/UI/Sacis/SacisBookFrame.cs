/*
 * Drives one page of the saci book. Setup assigns the picture and IDs, numbers the label, jitters
 * the art and then runs CheckWasFound. CheckWasFound tests the saved masks and shows the check
 * mark and the first-seen time. It needs gd, which is fetched in SetupFrame, so Setup must come
 * first. UISacisBook re-runs CheckWasFound each time the book opens. SendFront and SendBack set
 * the front flag and fire the flip animation, and ToggleSibling reorders the frame by that flag.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;

public class SacisBookFrame : MonoBehaviour
{
    [SerializeField] private Text indexLabel;
    [SerializeField] private Text timestamp;
    [SerializeField] private GameObject checkMark;
    [SerializeField] private Transform artHolder;
    [SerializeField] private Vector2 positionVariation;
    [SerializeField] private Vector2 rotationVariation;

    private uint saciID;
    private uint saciID2;
    private GameData gd;
    private Animator anim;
    private bool found;
    private bool front;

    public void Setup(Sprite picture, uint id = 0, uint id2 = 0)
    {
        artHolder.GetComponent<Image>().sprite = picture;
        saciID = id;
        saciID2 = id2;

        // The enum member name from its sixth character on must parse as a number, or Parse
        // throws. id wins when it is nonzero, and the number shows as two digits, so 7 becomes 07.
        System.UInt32 index = id != 0 ? System.UInt32.Parse(((GnomeID)id).ToString().Substring(5)) : System.UInt32.Parse(((Gnome2ID)id2).ToString().Substring(5));
        indexLabel.text = index.ToString("00");

        SetupFrame();
    }

    private void SetupFrame()
    {
        anim = GetComponent<Animator>();
        gd = GameMaster.main.LocalGameData;

        Vector3 pos = artHolder.localPosition;
        pos.x += Utils.GetRandomInXYRange(positionVariation);
        pos.y += Utils.GetRandomInXYRange(positionVariation);
        artHolder.localPosition = pos;

        Quaternion rot = artHolder.localRotation;
        rot *= Quaternion.Euler(0, 0, Utils.GetRandomInXYRange(rotationVariation));
        artHolder.localRotation = rot;

        CheckWasFound();
    }

    public void SendBack()
    {
        front = false;
        anim.SetTrigger("flip");
    }

    public void SendFront()
    {
        front = true;
        anim.SetTrigger("flip");
    }

    private void ToggleSibling()
    {
        if (front)
        {
            transform.SetAsFirstSibling();
        }
        else
        {
            transform.SetAsLastSibling();
        }
    }

    public void CheckWasFound()
    {
        // Once found is true the check is skipped, so the timestamp is looked up, stored and saved
        // only on the first success.
        if (found) return;

        found = (gd.gnomes & saciID) != 0 || (gd.gnomes2 & saciID2) != 0;
        checkMark.SetActive(found);
        timestamp.gameObject.SetActive(found);

        if (found)
        {
            System.DateTime date;

            // Second-pack keys add 100 so they stay apart from first-pack bit indices. A key
            // missing from saciTimestamp gets the current time, and the game is saved right away.
            int tsKey = saciID != 0 ? Utils.BitIndex(saciID) : 100 + Utils.BitIndex(saciID2);

            if (gd.saciTimestamp.ContainsKey(tsKey))
            {
                date = gd.saciTimestamp[tsKey];
            }
            else
            {
                date = System.DateTime.Now;
                gd.saciTimestamp.Add(tsKey, date);
                GameMaster.main.SaveGameData();
            }

            timestamp.text = date.ToString("g", CultureInfo.InvariantCulture);
        }
    }
}
