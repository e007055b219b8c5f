/*
 * Runs the in-game part of a networked X and O match on a nine-cell board whose cells are
 * GameObjects named 0 to 8. Once ButtonListener sets start and startstart, Update takes over that
 * socket and starts listenServer on a background thread. The thread only parses framed server
 * messages and raises static flags, also storing win, ufpos and myMoveSymb. Update consumes each
 * flag on Unity's main thread, changes the board and texts, then clears it. Clicks on an open cell
 * send its name with #MM, and at game end the board and flags are reset, scores updated and #FF
 * sent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public class GamePlayer : MonoBehaviour
{
    public Socket sender;
    public bool start = false;
    public bool startstart = false;
    /// <summary>
    /// These flags are set by the listener thread and read and cleared in Update, so scene objects
    /// are changed only from Update.
    /// </summary>
    public static bool pgstart = false;
    public static bool ytstart = false;
    public static bool ufstart = false;
    public static bool gmstart = false;
    public static bool gfstart = false;
    public static string ufpos;
    public Thread myListener;
    /// <summary>
    /// True means this player places X and the opponent O, as set by the last #YT message.
    /// </summary>
    public static bool myMoveSymb;
    public static bool myMove = false;
    public GameObject x;
    public GameObject o;
    public GameObject tmpobj;
    public List<GameObject> objList = new List<GameObject>();
    public RaycastHit hit;

    // GAMEOVER
    public static int win;
    public int myScore = 0;
    public int enemyScore = 0;

    // Start is called before the first frame update
    void Start()
    {
    }

    /// <summary>
    /// Loops on the socket until the peer closes with a zero-byte read or any exception is thrown,
    /// whichever comes first.
    /// </summary>
    public void listenServer(object arg)
    {

        sender = (Socket)arg;
        while (true)
        {
            try
            {
                byte[] lengthBytes = new byte[4];
                if (sender.Receive(lengthBytes) == 0)
                {
                    break;
                }
                byte[] mesBytes = ReceiveMessage(sender, BitConverter.ToInt32(lengthBytes, 0));
                String mes = Encoding.ASCII.GetString(mesBytes);
                Debug.Log(mes);
                // Tags are tested with Contains in separate if blocks, so a message carrying
                // several tags raises every matching flag.
                if (mes.Contains("#PG"))
                {
                    pgstart = true;
                }

                if (mes.Contains("#YT"))
                {
                    // The first character carries the value: '1' makes this player X, anything
                    // else makes it O.
                    if (mes[0] == '1')
                    {
                        myMoveSymb = true;
                    }
                    else
                    {
                        myMoveSymb = false;
                    }
                    ytstart = true;
                }

                if (mes.Contains("#WR"))
                {
                    myMove = true;
                }

                if (mes.Contains("#UF"))
                {
                    // Only the first character is kept as the cell name, so cell positions must be
                    // single characters.
                    ufpos = mes.Substring(0, 1);
                    ufstart = true;
                }

                if (mes.Contains("#GM"))
                {
                    gmstart = true;
                }

                if (mes.Contains("#GF"))
                {
                    if (mes[0] == '1')
                    {
                        win = 1;
                    }
                    else
                    {
                        win = 0;
                    }
                    gfstart = true;
                }
                // Checked after #GF, so if both tags appear win ends as -1.
                if (mes.Contains("#TG"))
                {
                    win = -1;
                    gfstart = true;
                }
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.StackTrace);
                break;
            }
        }
    }

    void OnDestroy()
    {
        // The null check covers the case where no game was started and the socket was never
        // assigned here.
        sender?.Close();
    }

    // Update is called once per frame
    void Update()
    {
        // Nothing below runs until ButtonListener.SendReady sets start.
        if (start)
        {
            // Game over is handled first in the frame: placed marks are destroyed, pending flags
            // dropped, all nine cells reopened and the score redrawn before #FF is sent.
            if (gfstart)
            {
                gfstart = false;
                foreach(GameObject ob in objList)
                {
                    Destroy(ob);
                }
                objList.Clear();
                ytstart = false;
                pgstart = false;
                myMove = false;
                gmstart = false;
                ufstart = false;

                for (int i = 0; i < 9; i++)
                {
                    GameObject.Find(i.ToString()).GetComponent<Target>().active = true;
                }

                if (win == 1)
                {
                    myScore += 1;
                    GameObject.Find("Text").GetComponent<Text>().text = "You won!";
                }
                else if (win == 0)
                {
                    enemyScore += 1;
                    GameObject.Find("Text").GetComponent<Text>().text = "You lost!";
                }

                GameObject.Find("Score").GetComponent<Text>().text = myScore + " : " + enemyScore;

                CustomSend("#FF");

            }

            // Runs once. The socket comes from the Panel's ButtonListener, and from then on only
            // the listener thread reads incoming messages.
            if (startstart)
            {
                sender = GameObject.Find("Panel").GetComponent<ButtonListener>().sender;
                myListener = new Thread(this.listenServer);
                myListener.Start(sender);
                startstart = false;
                GameObject.Find("StatusText").SetActive(false);
                GameObject.Find("Score").GetComponent<Text>().text = myScore + " : " + enemyScore;
            }

            if (ytstart)
            {
                if (myMoveSymb == true)
                {
                    GameObject.Find("Text").GetComponent<Text>().text = "X";
                }
                else
                {
                    GameObject.Find("Text").GetComponent<Text>().text = "O";
                }
                ytstart = false;
            }

            if (pgstart)
            {
                GameObject.Find("Panel").SetActive(false);
                pgstart = false;
            }

            // While it is this player's move, Fire1 casts a ray up to 100 units forward from the
            // camera against layer mask 1, the Default layer.
            if (Input.GetAxis("Fire1") > 0 && myMove)
            {
                if (Physics.Raycast(transform.position,
                               transform.TransformDirection(Vector3.forward),
                               out hit, 100, 1))
                {
                    GameObject target = hit.collider.gameObject;
                    if (target.tag == "Target" && target.GetComponent<Target>().active)
                    {
                        CustomSend(target.name + "#MM");
                        // Cleared right after sending, so one click sends one #MM until a later
                        // #WR allows another move.
                        myMove = false;
                    }
                }
            }

            // #GM places this player's symbol on the collider kept in hit from the last successful
            // raycast, then closes that cell.
            if (gmstart)
            {
                GameObject target = hit.collider.gameObject;
                myMove = false;
                if (myMoveSymb == true)
                {
                    tmpobj = Instantiate(x);
                }
                else
                {
                    tmpobj = Instantiate(o);
                }
                objList.Add(tmpobj);
                tmpobj.transform.position = target.transform.position;
                target.GetComponent<Target>().active = false;
                gmstart = false;
            }

            // #UF places the opponent's symbol on the cell named by ufpos and closes that cell.
            if (ufstart)
            {
                if (myMoveSymb == true)
                {
                    tmpobj = Instantiate(o);
                }
                else
                {
                    tmpobj = Instantiate(x);
                }
                objList.Add(tmpobj);
                tmpobj.transform.position = GameObject.Find(ufpos).transform.position;
                GameObject.Find(ufpos).GetComponent<Target>().active = false;
                ufstart = false;
            }
        }
    }

    /// <summary>
    /// Uses the same length-prefixed ASCII framing as ButtonListener.CustomSend, writing on the
    /// socket the listener thread reads from.
    /// </summary>
    public void CustomSend(string str)
    {
        int length = Encoding.ASCII.GetByteCount(str);
        byte[] byteMes = Encoding.ASCII.GetBytes(str);
        byte[] lengthBytes = BitConverter.GetBytes(length);
        sender.Send(lengthBytes);
        sender.Send(byteMes);
    }

    /// <summary>
    /// Reads one framed message: a 4-byte BitConverter length, then that many ASCII bytes.
    /// </summary>
    public string CustomRead()
    {
        byte[] lengthBytes = new byte[4];
        sender.Receive(lengthBytes);
        byte[] mesBytes = ReceiveMessage(sender, BitConverter.ToInt32(lengthBytes, 0));
        return Encoding.ASCII.GetString(mesBytes);
    }

    /// <summary>
    /// Gathers count bytes in chunks of at most 1024, e.g. 2500 as 1024, 1024 and 452, and returns
    /// fewer only if the peer closes first. A negative count throws, which ends listenServer's
    /// loop.
    /// </summary>
    private static byte[] ReceiveMessage(Socket socket, int count)
    {
        if (count < 0)
        {
            throw new InvalidDataException("Invalid message length: " + count);
        }
        MemoryStream stream = new MemoryStream();
        byte[] chunk = new byte[1024];
        while (stream.Length < count)
        {
            int received = socket.Receive(chunk, (int)Math.Min(chunk.Length, count - stream.Length), SocketFlags.None);
            if (received == 0)
            {
                break;
            }
            stream.Write(chunk, 0, received);
        }
        return stream.ToArray();
    }
}
