// Stand-in for the game server that the client talks to on port 11001 (not part of the first
// commit): lobbies of two players and rounds of tic-tac-toe, in the protocol the scripts speak.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public class Lobby
{
    // players[0] created the lobby and plays X.
    public Socket[] players = new Socket[2];
    public bool[] ready = new bool[2];
    public bool[] finished = new bool[2];
    public int[] board = new int[9];
    public int turn;
}

public class GameServer
{
    static int[][] lines = { new[] { 0, 1, 2 }, new[] { 3, 4, 5 }, new[] { 6, 7, 8 }, new[] { 0, 3, 6 }, new[] { 1, 4, 7 }, new[] { 2, 5, 8 }, new[] { 0, 4, 8 }, new[] { 2, 4, 6 } };
    public static Dictionary<string, Lobby> lobbies = new Dictionary<string, Lobby>();

    public static void Main()
    {
        Start().Join();
    }

    public static Thread Start()
    {
        TcpListener listener = TcpListener.Create(11001);
        listener.Start();
        Console.WriteLine("Listening on port 11001");
        Thread accepting = new Thread(() =>
        {
            while (true)
            {
                Socket client = listener.AcceptSocket();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        });
        accepting.IsBackground = true;
        accepting.Start();
        return accepting;
    }

    static void Serve(Socket client)
    {
        Lobby lobby = null;
        try
        {
            string mes;
            while ((mes = Read(client)) != null)
            {
                Console.WriteLine(mes);
                if (mes == "#FF")
                {
                    // A pause before the next round lets both players read the result.
                    Thread.Sleep(2000);
                }
                lock (lobbies)
                {
                    lobby = Handle(client, lobby, mes);
                }
            }
        }
        catch (SocketException)
        {
        }
    }

    static Lobby Handle(Socket client, Lobby lobby, string mes)
    {
        string arg = mes.Split('#')[0];
        if (mes.EndsWith("#CL") && !lobbies.ContainsKey(arg))
        {
            lobby = new Lobby();
            lobby.players[0] = client;
            lobbies[arg] = lobby;
            Send(client, "#GG");
        }
        else if (mes.EndsWith("#LN") && lobbies.ContainsKey(arg) && lobbies[arg].players[1] == null)
        {
            lobby = lobbies[arg];
            lobby.players[1] = client;
            Send(client, "#GG");
        }
        else if (mes.EndsWith("#CL") || mes.EndsWith("#LN"))
        {
            Send(client, "#NO");
        }
        if (lobby == null)
        {
            return null;
        }
        int me = Array.IndexOf(lobby.players, client);
        Socket other = lobby.players[1 - me];
        if (mes == "#RG")
        {
            lobby.ready[me] = true;
            Send(client, "#WP");
            if (lobby.ready.All(r => r))
            {
                Send(lobby.players[0], "#PG");
                Send(lobby.players[1], "#PG");
                StartRound(lobby);
            }
        }
        else if (mes.EndsWith("#MM") && lobby.turn == me && lobby.board[int.Parse(arg)] == 0)
        {
            int cell = int.Parse(arg);
            lobby.board[cell] = me + 1;
            Send(client, "#GM");
            Send(other, cell + "#UF");
            if (lines.Any(line => line.Contains(cell) && line.All(i => lobby.board[i] == me + 1)))
            {
                Send(client, "1#GF");
                Send(other, "0#GF");
            }
            else if (lobby.board.All(b => b != 0))
            {
                Send(client, "#TG");
                Send(other, "#TG");
            }
            else
            {
                lobby.turn = 1 - me;
                Send(other, "#WR");
            }
        }
        else if (mes == "#FF")
        {
            lobby.finished[me] = true;
            if (lobby.finished.All(f => f))
            {
                lobby.finished = new bool[2];
                StartRound(lobby);
            }
        }
        return lobby;
    }

    static void StartRound(Lobby lobby)
    {
        lobby.board = new int[9];
        lobby.turn = 0;
        Send(lobby.players[0], "1#YT");
        Send(lobby.players[1], "0#YT");
        Send(lobby.players[0], "#WR");
    }

    // Framing both ways: 4-byte length, then that many ASCII bytes.
    public static void Send(Socket socket, string mes)
    {
        byte[] bytes = Encoding.ASCII.GetBytes(mes);
        socket.Send(BitConverter.GetBytes(bytes.Length));
        socket.Send(bytes);
    }

    public static string Read(Socket socket)
    {
        byte[] length = Receive(socket, 4);
        byte[] bytes = length == null ? null : Receive(socket, BitConverter.ToInt32(length, 0));
        return bytes == null ? null : Encoding.ASCII.GetString(bytes);
    }

    static byte[] Receive(Socket socket, int count)
    {
        byte[] bytes = new byte[count];
        for (int got = 0; got < count; )
        {
            int received = socket.Receive(bytes, got, count - got, SocketFlags.None);
            if (received == 0)
            {
                return null;
            }
            got += received;
        }
        return bytes;
    }
}
