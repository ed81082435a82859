/*
 * Place ids run without gaps from 1 to 47, and the list mixes location names with other entries
 * such as camera, evolution and voice.
 */
namespace Belririx.Masterdata.Item {
	/// <summary>プレイス種類</summary>
	public enum Place{
		Both = 1,
		Theater = 2,
		Richcafe = 3,
		Park = 4,
		Parklunch = 5,
		Bookstore = 6,
		Corridor = 7,
		Classroom = 8,
		Restaurantcounter = 9,
		Zoo = 10,
		Stationhome = 11,
		Careercounselingroom = 12,
		Room = 13,
		Cafe = 14,
		Ginza = 15,
		Electrictown = 16,
		Bakeryinside = 17,
		Omotesando = 18,
		Park1 = 19,
		Schoolcafeteria = 20,
		Reduceddiameter = 21,
		Rooftop = 22,
		Gymnasium = 23,
		Schoolyard = 24,
		Stationticketgate = 25,
		Stationticketvendingmachines = 26,
		Municipalhospital = 27,
	    Shoppingstreet = 28,
		Himegoto = 29,
		Homescene = 30,
		/// <summary>
		/// Eight camera entries, Cameraa to Camerah, occupy values 31 through 38 in order.
		/// </summary>
		Cameraa = 31,
		Camerab = 32,
		Camerac = 33,
		Camerad = 34,
		Camerae = 35,
		Cameraf = 36,
		Camerag = 37,
		Camerah = 38,
		Swimware = 39,
		Evolution = 40,
		Voice = 41,
		Himitsu = 42,
		Bromaid = 43,
		/// <summary>モーション</summary>
		Motion = 44,
		Zoom = 45,
		Rad = 46,
		Bgset = 47,
	}
}
