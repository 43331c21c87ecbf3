/*
 * Defines one reader per supported game. Each subclass overrides Start to call the base ReadData
 * with its game's fetcher type and a null second argument. The subclasses differ only in that
 * type, so supporting another game takes a fetcher plus a matching subclass here.
 */
using DataReaders;

namespace DashServer.Readers
{
	public class ACDataReader : DataReaderBase
	{
		public override void Start() { ReadData(typeof(ACDataFetcher), null); }
	}

	public class iRacingDataReader : DataReaderBase
	{
		/// <summary>
		/// Unlike the others, this reader points at the fetcher type named with the _OLD suffix.
		/// </summary>
		public override void Start() { ReadData(typeof(iRacing_DataFetcher_OLD), null); }
	}

	public class GTR2DataReader : DataReaderBase
	{
		public override void Start() { ReadData(typeof(GTR2DataFetcher), null); }
	}

	public class GTLDataReader : DataReaderBase
	{
		public override void Start() { ReadData(typeof(GTLDataFetcher), null); }
	}

	public class RaceDataReader : DataReaderBase
	{
		public override void Start() { ReadData(typeof(RaceDataFetcher), null); }
	}

	public class R3EDataReader : DataReaderBase
	{
		public override void Start() { ReadData(typeof(R3EDataFetcher), null); }
	}

	public class TestDataReader : DataReaderBase
	{
		public override void Start() { ReadData(typeof(TestDataFetcher), null); }
	}

	public class PCarsReader : DataReaderBase
	{
		public override void Start() { ReadData(typeof(PCDataFetcher), null); }
	}

	public class rF2DataReader : DataReaderBase
	{
		public override void Start() { ReadData(typeof(rFactor2DataFetcher), null); }
	}

	public class LFSReader : DataReaderBase
	{
		public override void Start() { ReadData(typeof(LFSDataFetcher), null); }
	}

	public class CMastersReader : DataReaderBase
	{
		public override void Start() { ReadData(typeof(CMastersDataFetcher), null); }
	}
}
