/*
 * Runs the Player against the server, which the static constructor starts once in this process, by
 * typing lines and checking the Player's screen, texts and camera angles. The game test plays O
 * itself over a raw socket: it sends framed messages with GameServer.Send and reads each reply in
 * order through Expect. Lobbies are never removed, so each test uses its own lobby name.
 */
using System.Linq;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// One class, so the tests run one at a time against the one server on port 11001.
public class GameTests
{
    static GameTests()
    {
        GameServer.Start();
    }

    static Player Connected()
    {
        Player player = new Player();
        player.Type("ConnectBTN");
        return player;
    }

    static string TextOf(string name)
    {
        return GameObject.Find(name).GetComponent<Text>().text;
    }

    /// <summary>
    /// Each Read waits for the next framed message, so the order must match. A message that never
    /// comes times out with a SocketException.
    /// </summary>
    static void Expect(Socket socket, params string[] messages)
    {
        foreach (string mes in messages)
        {
            Assert.Equal(mes, GameServer.Read(socket));
        }
    }

    // The player aims and clicks; the opponent sees the move and answers on another cell.
    static void Turn(Player player, Socket opponent, string aim, string seen, string reply)
    {
        // The opponent must see the clicked cell as n#UF, then #WR for its turn. Its reply n#MM is
        // accepted with #GM.
        player.Type(aim);
        player.Type("fire");
        Expect(opponent, seen, "#WR");
        GameServer.Send(opponent, reply);
        Expect(opponent, "#GM");
    }

    [Fact]
    public void MouseTurnsTheCameraWithinNinetyDegrees()
    {
        Player player = new Player();
        // The expected angles move two degrees per unit: yaw rises by twice X and pitch falls by
        // twice Y, each clamped to ±90. "mouse 1,5 x" fails to parse, so 0.5 then takes yaw from
        // -90 to -89.
        player.Type("mouse 10 -5");
        Assert.Equal(new Vector3(10, 20, 0), player.mainCamera.transform.eulerAngles);
        player.Type("mouse 100 0");
        player.Type("mouse 0 100");
        Assert.Equal(new Vector3(-90, 90, 0), player.mainCamera.transform.eulerAngles);
        player.Type("mouse -200 -200");
        Assert.Equal(new Vector3(90, -90, 0), player.mainCamera.transform.eulerAngles);
        player.Type("mouse 1,5 x");
        player.Type("mouse 0.5 0");
        Assert.Equal(new Vector3(90, -89, 0), player.mainCamera.transform.eulerAngles);
    }

    [Fact]
    public void ConnectWithAnEmptyIpReachesLocalhost()
    {
        Player player = Connected();
        Assert.Equal("localhost", player.panel.transform.Find("InputIpIB").GetComponent<InputField>().text);
        Assert.StartsWith("Panel: InputIpIB CreateNewIB JoinIB ConnectBTN CreateBTN JoinBTN StatusText\n", player.Screen());
    }

    [Fact]
    public void CreateLobby()
    {
        Player player = Connected();
        player.Type("CreateBTN");
        Assert.Equal("Invalid lobby name", TextOf("StatusText"));
        player.Type("CreateNewIB created");
        player.Type("CreateBTN");
        Assert.StartsWith("Panel: ReadyButton StatusText\nStatusText: Connected to lobby : created\n", player.Screen());
        // The server already holds "created", so this second Player's create is refused.
        player = Connected();
        player.Type("CreateNewIB created");
        player.Type("CreateBTN");
        Assert.Equal("Cant connect to lobby", TextOf("StatusText"));
    }

    [Fact]
    public void JoinLobby()
    {
        Player player = Connected();
        player.Type("CreateNewIB joined");
        player.Type("CreateBTN");
        player = Connected();
        player.Type("JoinIB unknown");
        player.Type("JoinBTN");
        Assert.Equal("Cant connect to lobby", TextOf("StatusText"));
        player.Type("JoinIB joined");
        player.Type("JoinBTN");
        Assert.StartsWith("Panel: ReadyButton StatusText\nStatusText: Connected to lobby : joined\n", player.Screen());
    }

    [Fact]
    public void PlayAWonAndALostRound()
    {
        Player player = Connected();
        player.Type("CreateNewIB game");
        player.Type("CreateBTN");
        player.Type("ReadyButton");
        Assert.Equal("You are ready, wait for second player...", player.panel.GetComponent<ButtonListener>().label.text);
        // A background thread cannot keep the test process alive if the test fails before
        // OnDestroy runs.
        player.mainCamera.GetComponent<GamePlayer>().myListener.IsBackground = true;
        Socket opponent = new Socket(SocketType.Stream, ProtocolType.Tcp);
        opponent.ReceiveTimeout = 5000;
        opponent.Connect("localhost", 11001);
        // Joining makes the opponent players[1], so it plays O. The server sends 1#YT and #WR to
        // the client, which moves first.
        GameServer.Send(opponent, "game#LN");
        GameServer.Send(opponent, "#RG");
        Expect(opponent, "#GG", "#WP", "#PG", "0#YT");
        player.Type("wait");
        Assert.Null(GameObject.Find("Panel"));
        Assert.Equal("X", TextOf("Text"));
        Assert.Equal("0 : 0", TextOf("Score"));

        // X on 0, O on 3, X on 1, O on 4, X on 2 wins.
        Turn(player, opponent, "mouse -7 7", "0#UF", "3#MM");
        Assert.False(GameObject.Find("0").GetComponent<Target>().active);
        Turn(player, opponent, "mouse 7 0", "1#UF", "4#MM");
        // The O on 4 is not shown yet, because it came after the player's last frames and Screen
        // runs none.
        Assert.EndsWith("XX.\nO..\n...\n", player.Screen());
        player.Type("mouse 7 0");
        player.Type("fire");
        Assert.Equal("You won!", TextOf("Text"));
        Assert.Equal("1 : 0", TextOf("Score"));
        Assert.EndsWith("...\n...\n...\n", player.Screen());
        Assert.All(Enumerable.Range(0, 9), i => Assert.True(GameObject.Find(i.ToString()).GetComponent<Target>().active));
        Expect(opponent, "2#UF", "0#GF");
        GameServer.Send(opponent, "#FF");
        Expect(opponent, "0#YT");

        // X on 2, O on 3, X on 8, O on 4, X on 6, O on 5 wins.
        player.Type("wait");
        Assert.Equal("X", TextOf("Text"));
        // The camera still aims at cell 2. Pitching 28 degrees down reaches cell 8, then yawing 28
        // degrees left reaches cell 6.
        Turn(player, opponent, "wait", "2#UF", "3#MM");
        Turn(player, opponent, "mouse 0 -14", "8#UF", "4#MM");
        Turn(player, opponent, "mouse -14 0", "6#UF", "5#MM");
        Expect(opponent, "1#GF");
        player.Type("wait");
        Assert.Equal("You lost!", TextOf("Text"));
        Assert.Equal("1 : 1", TextOf("Score"));

        // Quitting closes the connection and ends the listener.
        player.Call("OnDestroy");
        Assert.True(player.mainCamera.GetComponent<GamePlayer>().myListener.Join(5000));
    }
}
