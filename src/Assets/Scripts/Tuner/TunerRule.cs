/*
 * Holds one tuning target: a slot position, a note name, a target frequency with its min–max band,
 * a cursor step and a resource key.
 */
namespace Assets.Scripts.Tuner
{
	public struct TunerRule
	{
		public int pos;
		public string name;
		public float fre;
		public float minFre;
		public float maxFre;
		public float cursorStep;
		public string resName;


		public TunerRule(int pos,string name,float fre,float min,float max,float step,string res){
			this.pos = pos;
			this.name = name;
			this.fre = fre;
			this.minFre = min;
			this.maxFre = max;
			this.cursorStep = step;
			this.resName = res;
		}
	}
}
