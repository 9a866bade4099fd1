/// <summary>
/// Holds one score's practice setup: capo, chords, level rules, title, description and collection
/// flag.
/// </summary>
public class PracticeData{

	public int id;
	public int[] into_condition;
	public int[] tuner_arr;
	public int capo=0;
	public ChordData[] chords;
	public PracticeRule[] games;
	public string title;
	public string describe="描述";
	public int collection;
}
