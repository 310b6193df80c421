namespace SeldeTix.Helpers
{
	/// <summary>
	/// Maps progress within a step onto an overall range; NextStep must be called before the first
	/// step, while CurrentStep is still 0.
	/// </summary>
	public class StepCalculator
	{
		public int NumberOfSteps { get; private set; }
		public int CurrentStep { get; private set; }
		private double MinProgVal { get; set; }
		private double MaxProgVal { get; set; }

		public StepCalculator(int numberOfSteps)
		{
			// A value of zero steps makes stepSize infinite, which yields NaN or Infinity.
			NumberOfSteps = numberOfSteps;
			CurrentStep = 0;
			MinProgVal = 0;
			MaxProgVal = 100;
		}


		/// <summary>
		/// Calculates the overall progress value across multiple steps.
		/// </summary>
		/// <param name="currentProgVal">
		/// The progress value within the current step (typically ranging from 0 to 100).
		/// This represents the percentage completion of the current operation.
		/// </param>
		/// <returns>
		/// Returns a double representing the overall progress, scaled to the range defined
		/// by MinProgVal and MaxProgVal, taking into account which step is currently executing.
		/// </returns>
		public double CalculateProgress(double currentProgVal)
		{
			// Calculate how much progress each step represents
			double stepSize = (MaxProgVal - MinProgVal) / NumberOfSteps;

			// Calculate the starting progress value for the current step
			double startProgressForCurrentStep = MinProgVal + (CurrentStep - 1) * stepSize;

			// Calculate what would be the progress value if the current step were complete (100%)
			double maxProgressForCurrentStep = startProgressForCurrentStep + stepSize;

			// Scale the current progress (0-100) to be between the step's start and end values
			return startProgressForCurrentStep + ((currentProgVal / 100) * (maxProgressForCurrentStep - startProgressForCurrentStep));
		}



		/// <summary>
		/// Calls made after the last step are ignored, so the range is also left unchanged.
		/// </summary>
		public void NextStep(double minProgVal, double maxProgVal)
		{
			if (CurrentStep < NumberOfSteps)
			{
				CurrentStep++;
				MinProgVal = minProgVal;//Round this to the nearest whole number before passing it to this function
				MaxProgVal = maxProgVal;//Round this to the nearest whole number before passing it to this function
			}
		}

	}
}
