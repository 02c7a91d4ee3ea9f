// The host's part: starts the stand-in player (stubs/UnityEngine) on the game and feeds it the typed commands.
using System;

UnityStandIn.StandInPlayer.RunConsole(typeof(Assets.Scripts.GameManager).Assembly, Console.In, Console.Out);
