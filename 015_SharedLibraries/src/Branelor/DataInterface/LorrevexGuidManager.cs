/*
 * Maps fixed buffer id strings to fixed GUIDs for the streams of a lorrevex file, so the same
 * buffer id gives the same GUID in every run. A static constructor fills one shared dictionary
 * before any member is first used. GetGuidForStream then looks up a GUID by buffer id alone.
 * GetTimestampBufferIdFromSpikeBufferId turns a spike buffer id into the id of its timestamp
 * buffer, whose GUID can then be fetched the same way. This class writes to the table only in its
 * static constructor, which adds 125 entries.
 */
using NorneMex.Core.Streams;
using System;
using System.Collections.Generic;

namespace Branelor.DataInterface
{
	/// <summary>
	/// The GUIDs of the recorder buffers for all streams of a DataExplorer file (lorrevex) are fix
	/// </summary>
	public static class LorrevexGuidManager
	{
		/// <summary>
		/// Each key is a four-letter prefix for the stream kind plus a four-digit number, except
		/// the single dig_evt1 key. Lookups are case-sensitive because the dictionary uses the
		/// default string comparer.
		/// </summary>
		public static Dictionary<string, Guid> lorrevexGuids;

		/// <summary>
		/// Runs once, before the first access to any static member, so callers never see a
		/// half-filled table. Dictionary.Add throws ArgumentException on a repeated key. A
		/// duplicated id added here would make the type initializer fail, and every later use of
		/// the class would throw TypeInitializationException.
		/// </summary>
		static LorrevexGuidManager()
		{
			lorrevexGuids = new Dictionary<string, Guid>();

			// Electrode ids go up to 0002, while analog and digital ids stop at 0001. Asking for
			// elec0003 or anlg0002 therefore throws KeyNotFoundException in GetGuidForStream.
			lorrevexGuids.Add("elec0001", new Guid("534F75F1-02F9-4B09-BDD8-4C723F68D8DF"));
			lorrevexGuids.Add("elec0002", new Guid("A61A2970-A11F-4311-9D47-DBF86CFBE042"));
			lorrevexGuids.Add("anlg0001", new Guid("80944EB3-9347-4046-9539-62CF995B0F7C"));
			lorrevexGuids.Add("digi0001", new Guid("B9DCFAB8-85EE-45EA-969E-98C065F57764"));

			// Twenty filter buffers, filt0001 to filt0020. The numbers are zero-padded to four
			// digits, so every key except dig_evt1 is eight characters long.
			lorrevexGuids.Add("filt0001", new Guid("EA4AA366-09D3-4F1B-B284-37F6D43A60C7"));
			lorrevexGuids.Add("filt0002", new Guid("2C8C67BC-A571-4AE5-894B-11A0A76879C9"));
			lorrevexGuids.Add("filt0003", new Guid("8615E82C-09A6-4AFE-BDAA-D7455D2F55DB"));
			lorrevexGuids.Add("filt0004", new Guid("6A3CD86F-FEB6-4C39-9C34-B01A8D1A41D4"));
			lorrevexGuids.Add("filt0005", new Guid("27B88670-B848-4EE7-828C-E1B4A6D7506C"));
			lorrevexGuids.Add("filt0006", new Guid("CD56E8E7-A6D4-4B4B-B3B9-81BA50101AB6"));
			lorrevexGuids.Add("filt0007", new Guid("A32BF9FC-A564-46BC-9118-83E039EA69CD"));
			lorrevexGuids.Add("filt0008", new Guid("CA760263-0944-4D44-B08C-C4FB9E7485A2"));
			lorrevexGuids.Add("filt0009", new Guid("FAEDAAFD-45AC-4A3F-833B-48F32BF15555"));
			lorrevexGuids.Add("filt0010", new Guid("0B30B230-57CB-401B-B45B-6122754FF4EC"));

			lorrevexGuids.Add("filt0011", new Guid("ED9CA2D2-D00C-4623-8094-3FB0E7FC10DE"));
			lorrevexGuids.Add("filt0012", new Guid("EF72F588-831D-4ED9-A431-18CAE9DB9F84"));
			lorrevexGuids.Add("filt0013", new Guid("22885F9F-4545-425B-BFE2-79E2C721A9DB"));
			lorrevexGuids.Add("filt0014", new Guid("D5C4447E-E130-4E6A-82A6-2BF109D2013F"));
			lorrevexGuids.Add("filt0015", new Guid("71C4F213-215F-44A8-8E3A-08EF65122381"));
			lorrevexGuids.Add("filt0016", new Guid("284E752B-5974-4944-A3C3-BAB0EA03B776"));
			lorrevexGuids.Add("filt0017", new Guid("92025AEE-D588-40F2-9AEF-52118CCF30B7"));
			lorrevexGuids.Add("filt0018", new Guid("F24B11CF-6C80-4447-A1A2-91229D039703"));
			lorrevexGuids.Add("filt0019", new Guid("C3F73E85-0B25-40BC-A774-742DAB17B858"));
			lorrevexGuids.Add("filt0020", new Guid("185231A4-D54F-4FA5-ABC2-E5256C6B454A"));

			// Trigger ids come in two blocks of twenty: trig0001 to trig0020 here and trig1001 to
			// trig1020 below. No id from trig0021 through trig1000 has an entry.
			lorrevexGuids.Add("trig0001", new Guid("78B675EE-BF1D-4A26-90F4-74396DA34C52"));
			lorrevexGuids.Add("trig0002", new Guid("1B016613-3676-4762-8642-DAE3DD78F654"));
			lorrevexGuids.Add("trig0003", new Guid("903A8E8B-9FAB-43CB-AD75-C4AA13F1448A"));
			lorrevexGuids.Add("trig0004", new Guid("71BBE134-D0E4-460F-9DBA-8C1CBE90B5D2"));
			lorrevexGuids.Add("trig0005", new Guid("0099499E-4546-46F8-8263-823F20DE94FA"));
			lorrevexGuids.Add("trig0006", new Guid("CE2FD675-CA4C-4E4E-8645-67530581095F"));
			lorrevexGuids.Add("trig0007", new Guid("962A4A89-8163-4F55-BD89-606AB5996293"));
			lorrevexGuids.Add("trig0008", new Guid("82FCFCD2-184A-483E-AEAF-834386EB15FE"));
			lorrevexGuids.Add("trig0009", new Guid("5B1AC637-214A-412F-AC5C-288B2ECB0E67"));
			lorrevexGuids.Add("trig0010", new Guid("55A9F7D5-B401-47C3-BC3E-69B6A8B5C157"));

			lorrevexGuids.Add("trig0011", new Guid("1F134550-232C-4DCA-9BE9-35E4407D3495"));
			lorrevexGuids.Add("trig0012", new Guid("4A1DE00A-7623-43B2-8056-76186AFC3246"));
			lorrevexGuids.Add("trig0013", new Guid("D0032088-45D4-4EF8-9046-B4FB199618EA"));
			lorrevexGuids.Add("trig0014", new Guid("5FF62D0C-E7FF-4B32-A01D-CDEC894BBD40"));
			lorrevexGuids.Add("trig0015", new Guid("9690FEBB-8473-4419-BBC4-B5B55C75B4A5"));
			lorrevexGuids.Add("trig0016", new Guid("5A58871F-FCA3-4C0B-9889-86A09D134698"));
			lorrevexGuids.Add("trig0017", new Guid("3DF13E69-1308-462A-B56F-69D62ABC3B80"));
			lorrevexGuids.Add("trig0018", new Guid("E13FAD01-506C-42F1-9090-60567028A1D9"));
			lorrevexGuids.Add("trig0019", new Guid("B1EB909C-9714-466F-93F7-91268931B386"));
			lorrevexGuids.Add("trig0020", new Guid("3C1861C1-B7DA-45A6-8356-D32CD9509353"));

			// The leading 1 in the number keeps these ids apart from the trig0 block above while
			// they stay eight characters long.
			lorrevexGuids.Add("trig1001", new Guid("B314403C-7E25-4095-BE99-D1003EDA8300")); //electrode stim
			lorrevexGuids.Add("trig1002", new Guid("A72F4F45-AF67-4141-ACD4-3C0D00BF3709")); //electrode stim
			lorrevexGuids.Add("trig1003", new Guid("AA4A72E8-41DA-4161-9683-80B1BC1A5F44")); //electrode stim
			lorrevexGuids.Add("trig1004", new Guid("CF9921A5-BCFB-461D-9DAB-0561E020643F")); //electrode stim
			lorrevexGuids.Add("trig1005", new Guid("C8F36D0F-1AC8-498F-81A7-959647E08EAA")); //electrode stim
			lorrevexGuids.Add("trig1006", new Guid("D3426F8F-A510-4314-A20E-262B24E7596B"));
			lorrevexGuids.Add("trig1007", new Guid("7EE082BF-09A4-4FEC-952A-376C6C0D8CDD"));
			lorrevexGuids.Add("trig1008", new Guid("AA72E881-B0C4-485B-B68E-8E0663BAA6A6"));
			lorrevexGuids.Add("trig1009", new Guid("C94CE6EA-F194-48FF-AFAF-2BA4CAA15D1B"));
			lorrevexGuids.Add("trig1010", new Guid("F12BB902-8532-4968-BEB9-DE90B74A86B7"));

			lorrevexGuids.Add("trig1011", new Guid("9DB32A0F-0CD5-4AB5-8C5D-D2ED1015530B"));
			lorrevexGuids.Add("trig1012", new Guid("42E3F851-4F0D-485F-9FE9-690A06E9CC38"));
			lorrevexGuids.Add("trig1013", new Guid("559D2625-4045-48AA-B2A0-1889E4970ED3"));
			lorrevexGuids.Add("trig1014", new Guid("9B24C62D-44BF-49F5-98EA-81E7D020B817"));
			lorrevexGuids.Add("trig1015", new Guid("D7EA3EF8-CC5D-4744-9BAF-F97406AFC7F9"));
			lorrevexGuids.Add("trig1016", new Guid("8D9114E2-BD18-45F1-A639-F9E7EF6F1E48"));
			lorrevexGuids.Add("trig1017", new Guid("ABE70237-2C1C-44D6-A09E-685D66D079DB"));
			lorrevexGuids.Add("trig1018", new Guid("14E94401-34BE-4F2A-8FEC-0A6D55E76D9D"));
			lorrevexGuids.Add("trig1019", new Guid("AC02766F-57BC-42F8-8F5A-DB245B936292"));
			lorrevexGuids.Add("trig1020", new Guid("506B10AB-BB0F-43D3-9C46-19E28B151156"));

			// Thirty spike buffers, spks0001 to spks0030. Each one has a timestamp buffer below
			// with the same four-digit number under the spts prefix, and
			// GetTimestampBufferIdFromSpikeBufferId relies on that pairing.
			lorrevexGuids.Add("spks0001", new Guid("E8D07DA4-7580-4F48-BDDD-9219F76CEEF5"));
			lorrevexGuids.Add("spks0002", new Guid("DE327DCB-8DAE-4817-8D4F-AAFB41F46EEE"));
			lorrevexGuids.Add("spks0003", new Guid("AFE00ADF-F292-40EA-9A8E-A468F9CFB3FD"));
			lorrevexGuids.Add("spks0004", new Guid("75ECF72A-2EB5-4C32-879D-AA87951D5404"));
			lorrevexGuids.Add("spks0005", new Guid("A30389E0-4620-40CC-BDC9-29DA8A5CA892"));
			lorrevexGuids.Add("spks0006", new Guid("402AE03E-E148-4F34-BCCB-02AB03616DD4"));
			lorrevexGuids.Add("spks0007", new Guid("0ECB5961-68E4-468A-83A7-98D8014ED79E"));
			lorrevexGuids.Add("spks0008", new Guid("8032CAC2-62EB-47F7-909F-CDEE86117E36"));
			lorrevexGuids.Add("spks0009", new Guid("EE11725C-FDC9-4B4D-8202-DD4FAF89F20D"));
			lorrevexGuids.Add("spks0010", new Guid("9C2B54BA-8F30-42A2-9536-94A3CD32BAAF"));

			lorrevexGuids.Add("spks0011", new Guid("F0A1E932-C416-4F2C-8388-E53C878542BF"));
			lorrevexGuids.Add("spks0012", new Guid("E109290B-E3EE-42B7-8256-BABE7A242449"));
			lorrevexGuids.Add("spks0013", new Guid("9206C6A6-BA90-4205-8759-4F76EB91BBAC"));
			lorrevexGuids.Add("spks0014", new Guid("7B7E0892-5AEE-4F0D-86FB-A4FA1047D98F"));
			lorrevexGuids.Add("spks0015", new Guid("F93CA80F-0577-4E8F-81B5-A796189EB049"));
			lorrevexGuids.Add("spks0016", new Guid("D6ECFD40-7E49-4ABB-AD7A-1DAD2ECFDFAF"));
			lorrevexGuids.Add("spks0017", new Guid("846B9296-AF99-4490-8886-E2094009AB04"));
			lorrevexGuids.Add("spks0018", new Guid("F06CE228-F315-49DB-BCC4-A490614B1B59"));
			lorrevexGuids.Add("spks0019", new Guid("DC69292E-4B52-4F53-BA53-6A9133ECE529"));
			lorrevexGuids.Add("spks0020", new Guid("6DFE6145-0786-45FF-A098-E24FA21C8B3E"));

			lorrevexGuids.Add("spks0021", new Guid("88A8487C-7545-4183-ACB1-8773E7C12369"));
			lorrevexGuids.Add("spks0022", new Guid("7D539825-9671-4C3B-994E-172984CB5D3A"));
			lorrevexGuids.Add("spks0023", new Guid("40D01B22-9745-495D-BE7E-15B5CECDA0A8"));
			lorrevexGuids.Add("spks0024", new Guid("575ED97D-D2D4-4E9E-90F9-49BF5050EB2D"));
			lorrevexGuids.Add("spks0025", new Guid("F5B8CAE0-B6BD-4B51-9C90-30BC4FC9F5AD"));
			lorrevexGuids.Add("spks0026", new Guid("6C4ACB45-FC06-42B5-9FDB-89BBEE7BE1C6"));
			lorrevexGuids.Add("spks0027", new Guid("19A65B1F-0FD8-4703-A281-DDC4A6B0FA26"));
			lorrevexGuids.Add("spks0028", new Guid("2DDBC51A-1663-48D8-ACD2-D7973DA0B777"));
			lorrevexGuids.Add("spks0029", new Guid("5365486E-1F9D-42B1-A1AF-C5B5E0786F3A"));
			lorrevexGuids.Add("spks0030", new Guid("54C5C900-33C8-46B7-A3DC-C133E9AB301F"));

			// Timestamp buffers match the spike block one for one, spts0001 to spts0030. Any spks
			// id in this table therefore converts to an spts id that is also present.
			lorrevexGuids.Add("spts0001", new Guid("30489B98-F124-4A8D-ADDB-A5C19BBFF1CF"));
			lorrevexGuids.Add("spts0002", new Guid("8B8872C8-3EDB-4704-9F07-39B4CCCD5851"));
			lorrevexGuids.Add("spts0003", new Guid("50781FD2-6465-41B3-8BC8-4BF6AA009090"));
			lorrevexGuids.Add("spts0004", new Guid("DFEB7AEF-A5E6-4822-891C-D25B53E351C7"));
			lorrevexGuids.Add("spts0005", new Guid("7E53CA99-DDAF-4CAD-91E0-456E807295DE"));
			lorrevexGuids.Add("spts0006", new Guid("DF9A9AEB-8C71-42CB-B5ED-F6C44FBF21E7"));
			lorrevexGuids.Add("spts0007", new Guid("0EF92600-A3D5-4656-B19B-43A87E8E17C5"));
			lorrevexGuids.Add("spts0008", new Guid("3F14D955-FC01-43E5-AA02-81D0005E132E"));
			lorrevexGuids.Add("spts0009", new Guid("8EC1CAA8-C86D-4577-A3C4-CA011E16839B"));
			lorrevexGuids.Add("spts0010", new Guid("B227C776-D9E7-4AEA-8BD5-8A9F4301FB8C"));

			lorrevexGuids.Add("spts0011", new Guid("734804E4-182F-4DFE-9099-855D91F2EAD3"));
			lorrevexGuids.Add("spts0012", new Guid("E54FC641-C894-41E2-BD13-35A9B305476E"));
			lorrevexGuids.Add("spts0013", new Guid("40FF628F-0D61-44E3-9389-17A80E33DF27"));
			lorrevexGuids.Add("spts0014", new Guid("4C933259-D5E9-4048-90D2-A2EE584E5344"));
			lorrevexGuids.Add("spts0015", new Guid("DF6C3F73-ECA7-4A17-BB4E-E645A65926E8"));
			lorrevexGuids.Add("spts0016", new Guid("E620E77E-B183-4D42-B34A-5D43546D0171"));
			lorrevexGuids.Add("spts0017", new Guid("6D822DBF-A3B7-4EE5-B445-F5465493AC05"));
			lorrevexGuids.Add("spts0018", new Guid("003B3D75-503C-41C9-9C51-3B38315A50F5"));
			lorrevexGuids.Add("spts0019", new Guid("AC579063-D325-4F4A-9F74-1021B3AD9B30"));
			lorrevexGuids.Add("spts0020", new Guid("352A5272-3E36-4579-8502-8F3807354C01"));

			lorrevexGuids.Add("spts0021", new Guid("654BBB9B-73AD-44FC-BA8C-1E3DAE386A38"));
			lorrevexGuids.Add("spts0022", new Guid("866E35FB-98EA-4ABC-9114-B98CBC7E0E41"));
			lorrevexGuids.Add("spts0023", new Guid("89A82B44-7284-45AB-A975-D80356F274EE"));
			lorrevexGuids.Add("spts0024", new Guid("CA9E248C-6B18-44A1-B87C-7E5A40EE7D57"));
			lorrevexGuids.Add("spts0025", new Guid("7DF7EC81-F192-4340-A191-AA196317DE5F"));
			lorrevexGuids.Add("spts0026", new Guid("EB5F4D39-A41D-49C9-A1D6-4BB3D544600B"));
			lorrevexGuids.Add("spts0027", new Guid("DD03D200-30B2-499E-BBB8-7D95ACD39ED2"));
			lorrevexGuids.Add("spts0028", new Guid("93F72FAF-5F88-4C84-B8A6-76AC6656857B"));
			lorrevexGuids.Add("spts0029", new Guid("ABAEFD62-635C-4D37-8695-0A9742F694BF"));
			lorrevexGuids.Add("spts0030", new Guid("3062447B-136A-443F-808B-D4A04AFD3AED"));

			// The only key outside the prefix-plus-number pattern. Its GUID is written in lower
			// case, which Guid parsing accepts, so it equals the same value written in upper case.
			lorrevexGuids.Add("dig_evt1", new Guid("e564aba6-c151-4e11-b26f-091ee1c05229"));

		}

		/// <summary>
		/// Only bufferId decides the result; streamType and streamSpecificTyp are accepted but not
		/// read. The dictionary indexer throws KeyNotFoundException for an id missing from the
		/// table and ArgumentNullException for null. Callers must therefore pass one of the fixed
		/// ids, for example spks0005 or dig_evt1.
		/// </summary>
		public static Guid GetGuidForStream(EnStreamType streamType, EnStreamSpecificType streamSpecificTyp, string bufferId)
		{
			//the written buffer id does contain the complete information -> no way to find the right guid
			return lorrevexGuids[bufferId];
		}

		/// <summary>
		/// Keeps the four characters after the prefix and puts spts in front, so spks0012 becomes
		/// spts0012. The prefix is not checked, so trig1001 would give spts1001, which has no table
		/// entry. Characters past the eighth are dropped, so spks00123 gives spts0012. An id
		/// shorter than eight characters makes Substring throw ArgumentOutOfRangeException, and
		/// null throws NullReferenceException.
		/// </summary>
		public static string GetTimestampBufferIdFromSpikeBufferId(string spikeBufferId)
		{
			// convert "spks0001" to "spts0001"
			// could be a dictionary, but the fix numbering is simple
			return "spts" + spikeBufferId.Substring(4, 4);
		}
	}

}
