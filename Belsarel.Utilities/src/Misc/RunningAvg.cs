/*
 * Tracks the mean of added values without storing them.
 */
namespace Belsarel.Utilities.Misc
{
	// Simple running average
	public class RunningAvg{
		double count = 0;
		double avg = 0;

		public double Avg { get {
			return avg;
		} }

		/// <summary>
		/// After adding 2 and 4, adding 6 gives (6+2*3)/3=4.
		/// </summary>
		public void add(double x){
			avg = (x + (count * avg)) / (count + 1);
			count++;
		}
	}

}
