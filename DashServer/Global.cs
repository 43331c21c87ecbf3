/*
 * Holds process-wide state shared between threads: the game currently detected and a static table
 * of every supported game. ProcessMonitor writes RunningGame when it finds or loses a game
 * process, and DataReaderBase copies it into working data when a reader starts.
 * DataReaderController looks up a game's reader type in GameInfoDictionary, and ProcessMonitor
 * scans its process names.
 */
using DashServer.Readers;
using Shared;
using System;
using System.Collections.Generic;

namespace DashServer
{
	public static class Global
	{
		/// <summary>
		/// GameType.None means no supported process is tracked. ProcessMonitor broadcasts this
		/// value as a single byte once a second.
		/// </summary>
		public static GameType RunningGame = GameType.None;
		public static int RunningGame_ProcId = 0;
		public static IntPtr RunningGame_MainModuleBaseAddress = new IntPtr();
		/// <summary>
		/// Keyed by GameType. Several games share one reader type, so one reader class can serve
		/// more than one entry. Process names are given without the .exe extension, as
		/// Process.GetProcessesByName expects, and a match on any one name detects the game. The
		/// first match found during the scan decides RunningGame. Reader must be a type deriving
		/// from DataReaderBase, because DataReaderController casts the created instance to it.
		/// </summary>
		public static Dictionary<GameType, GameInfo> GameInfoDictionary = new Dictionary<GameType, GameInfo>
			{
			    { GameType.AssettoCorsa, new GameInfo() { GameName = "Assetto Corsa", ProcessNames = new string[] { "acs", "acs_x86" }, Reader = typeof(ACDataReader) } },
			    { GameType.iRacing, new GameInfo() { GameName = "iRacing", ProcessNames = new string[] { "iRacingSim", "iRacingSimDX11", "iRacingSim64", "iRacingSim64DX11" }, Reader = typeof(iRacingDataReader) } },
			    { GameType.GTR2, new GameInfo() { GameName = "GTR 2", ProcessNames = new string[] { "GTR2" }, Reader = typeof(GTR2DataReader) } },
                { GameType.GTLegends, new GameInfo() { GameName = "GT Legends", ProcessNames = new string[] { "GTL" }, Reader = typeof(GTLDataReader) } },

                { GameType.Race, new GameInfo() { GameName = "Race 07", ProcessNames = new string[] { "Race_Steam" }, Reader = typeof(RaceDataReader) } },
                { GameType.RRRE, new GameInfo() { GameName = "RaceRoom Racing Experience", ProcessNames = new string[] { "RRRE" }, Reader = typeof(R3EDataReader) } },
                
                { GameType.TestData, new GameInfo() { GameName = "Test Data", ProcessNames = new string[] { "" }, Reader = typeof(TestDataReader) } },

				{ GameType.PCARS, new GameInfo() { GameName = "Project CARS", ProcessNames = new string[] { "pCARS", "pCARS64", "pCARSGld", "pCARS64Gld" }, Reader = typeof(PCarsReader) } },
				{ GameType.rF2, new GameInfo() { GameName = "rFactor 2", ProcessNames = new string[] { "rFactor2" }, Reader = (typeof(rF2DataReader)) } },
				{ GameType.rF1, new GameInfo() { GameName = "rFactor 1", ProcessNames = new string[] { "rFactor" }, Reader = (typeof(rF2DataReader)) } },
				{ GameType.GSCE, new GameInfo() { GameName = "Game Stock Car Extreme", ProcessNames = new string[] { "GSC" }, Reader = (typeof(rF2DataReader)) } },
				{ GameType.Automobilista, new GameInfo() { GameName = "Automobilista", ProcessNames = new string[] { "AMS" }, Reader = (typeof(rF2DataReader)) } },

                { GameType.LFS, new GameInfo() { GameName = "Live For Speed", ProcessNames = new string[] { "LFS" }, Reader = (typeof(LFSReader)) } },
                { GameType.BeamNG, new GameInfo() { GameName = "BeamNG", ProcessNames = new string[] { "BeamNG.drive" }, Reader = (typeof(LFSReader)) } },

                { GameType.DirtSeries, new GameInfo() { GameName = "Dirt Series", ProcessNames = new string[] { "drt", "dirt3_game", "dirt2_game" }, Reader = (typeof(CMastersReader)) } },
                { GameType.F1Series, new GameInfo() { GameName = "F1 Series", ProcessNames = new string[] { "F1_2010", "F1_2011", "F1_2012", "F1_2013", "F1_2014", "F1_2015", "F1_2016" }, Reader = (typeof(CMastersReader)) } },
                { GameType.Grid2, new GameInfo() { GameName = "Grid 2", ProcessNames = new string[] { "grid2", "grid2_avx" }, Reader = (typeof(CMastersReader)) } },
            };
	}
}
