namespace Belririx.Masterdata.Gacha
{
	// Id tags of the tables in this folder: they keep TaggedInt32 ids of different tables apart.
	public class BoxGachaBoxTag { }
	public class BoxGachaContentTag { }
	public class BoxGachaSequenceTag { }
	public class ConsumeDataTag { }
	public class GachaTag { }
	public class RandomGachaDropTableDetailTag { }
	public class RandomGachaDropTableTag { }
	public class RandomGachaSequenceTag { }
}
