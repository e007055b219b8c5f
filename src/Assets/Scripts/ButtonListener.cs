/*
 * Drives the lobby menu over one TCP connection. StartButton connects and reveals the create and
 * join controls. CreateLobby or JoinLobby sends the lobby name with a tag and waits for a reply
 * containing #GG. SendReady then sends #RG and, on a #WP reply, hands control to the GamePlayer on
 * the Main Camera by setting its start flags. Every exchange is a blocking request then reply on
 * the shared sender socket, framed as a 4-byte BitConverter length followed by ASCII text.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class ButtonListener : MonoBehaviour
{
	/// <summary>
	/// Assigned by ConnectToServer and later taken by GamePlayer for its listener thread, so it
	/// must be connected before any lobby or ready call.
	/// </summary>
	public Socket sender;
    public Text label;
    byte[] bytes = new byte[1024];

    public void StartButton()
    {
        // The lobby controls are shown only when the connection succeeds; on failure nothing
        // changes on screen.
        if (ConnectToServer())
        {
            transform.Find("CreateNewIB").gameObject.SetActive(true);
            transform.Find("CreateBTN").gameObject.SetActive(true);
            transform.Find("JoinIB").gameObject.SetActive(true);
            transform.Find("JoinBTN").gameObject.SetActive(true);
        }
    }

    private bool ConnectToServer()
    {
        try
        {
            InputField ip = transform.Find("InputIpIB").GetComponent<InputField>();
            // An empty address box falls back to localhost, and that value is written back into
            // the field.
            if (ip.text == "")
            {
                ip.text = "localhost";
            }
            
            // Host_Info 
            IPHostEntry ipHost = Dns.GetHostEntry(ip.text);
            // Only the first resolved address is tried on the fixed port 11001, and the socket is
            // created with that address's family so the two match.
            IPAddress ipAddr = ipHost.AddressList[0];
            IPEndPoint ipEndPoint = new IPEndPoint(ipAddr, 11001);

            // Create a Socket
            sender = new Socket(ipAddr.AddressFamily,
                                SocketType.Stream, ProtocolType.Tcp);
            
            sender.Connect(ipEndPoint);
        }
        catch(Exception ex)
        {
            Console.WriteLine(ex.StackTrace);
            Console.WriteLine("OOOPS");
            return false;
        }
        return true;
    }

    public void CreateLobby()
    {
        InputField lobby = transform.Find("CreateNewIB").GetComponent<InputField>();
        if (lobby.text == "")
        {
            label.text = "Invalid lobby name";
            return;
        }
        Console.WriteLine(lobby.text);
        // The lobby name is followed by the tag #CL, and CustomRead then blocks until the server
        // replies.
        CustomSend(lobby.text + "#CL");
        // Any reply containing #GG counts as success: all connection and lobby controls are hidden
        // and only the ready button stays.
        if (CustomRead().Contains("#GG"))
        {
            label.text = "Connected to lobby : " + lobby.text;
            transform.Find("CreateNewIB").gameObject.SetActive(false);
            transform.Find("InputIpIB").gameObject.SetActive(false);
            transform.Find("ConnectBTN").gameObject.SetActive(false);
            transform.Find("CreateBTN").gameObject.SetActive(false);
            transform.Find("JoinIB").gameObject.SetActive(false);
            transform.Find("JoinBTN").gameObject.SetActive(false);
            transform.Find("ReadyButton").gameObject.SetActive(true);
        }
        else
        {
            label.text = "Cant connect to lobby";
        }
    }

    public void SendReady()
    {
        Console.WriteLine("I am here");
        CustomSend("#RG");
        Console.WriteLine("SEND GOOD");
        string mes = CustomRead();
        Console.WriteLine("READ GOOD");
        // On #WP, start enables GamePlayer's Update logic and startstart makes it start its
        // listener thread on the next frame.
        if (mes.Contains("#WP"))
        {
            label.text = "You are ready, wait for second player...";
            transform.Find("ReadyButton").gameObject.SetActive(false);
            GamePlayer gp = GameObject.Find("Main Camera").GetComponent<GamePlayer>();
            gp.start = true;
            gp.startstart = true;
        }
        else
        {
            label.text = "Something went wrong :(";
        }
    }

    public void JoinLobby()
    {
        InputField lobby = transform.Find("JoinIB").GetComponent<InputField>();
        if (lobby.text == "")
        {
            label.text = "Invalid lobby name";
            return;
        }
        Console.WriteLine(lobby.text);
        // Same flow as CreateLobby, but the name is sent with the tag #LN.
        CustomSend(lobby.text + "#LN");
        if (CustomRead().Contains("#GG"))
        {
            label.text = "Connected to lobby : " + lobby.text;
            transform.Find("CreateNewIB").gameObject.SetActive(false);
            transform.Find("InputIpIB").gameObject.SetActive(false);
            transform.Find("ConnectBTN").gameObject.SetActive(false);
            transform.Find("CreateBTN").gameObject.SetActive(false);
            transform.Find("JoinIB").gameObject.SetActive(false);
            transform.Find("JoinBTN").gameObject.SetActive(false);
            transform.Find("ReadyButton").gameObject.SetActive(true);
        }
        else
        {
            label.text = "Cant connect to lobby";
        }
    }

    public void CustomSend(string str)
    {
        // The prefix is the ASCII byte count, e.g. "ab#CL" gives 5, sent as the 4 BitConverter
        // bytes in this machine's byte order before the text itself.
        int length = Encoding.ASCII.GetByteCount(str);
        byte[] byteMes = Encoding.ASCII.GetBytes(str);
        byte[] lengthBytes = BitConverter.GetBytes(length);
        sender.Send(lengthBytes);
        sender.Send(byteMes);
    }

    public string CustomRead()
    {
        byte[] lengthBytes = new byte[4];
        sender.Receive(lengthBytes);
        // The prefix is decoded with BitConverter.ToInt32, so both ends must use the same byte
        // order.
        byte[] mesBytes = ReceiveMessage(sender, BitConverter.ToInt32(lengthBytes, 0));
        return Encoding.ASCII.GetString(mesBytes);
    }

    /// <summary>
    /// Reads count bytes in chunks of at most 1024 and stops early only if the peer closes, e.g.
    /// count 2500 asks for 1024, 1024, then 452. A short result is returned as is, a zero count
    /// returns an empty array, and a negative count throws.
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
