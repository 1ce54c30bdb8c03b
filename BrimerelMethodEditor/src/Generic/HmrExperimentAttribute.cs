// HmrExperimentAttribute: marks an experiment class as a high mass range (HMR) experiment.
using System;

namespace Brimerel.MethodEditor.Generic
{
	/// <summary>
	/// Marks an experiment as one that needs a tunefile with HighMassRange on. Only its presence is
	/// tested.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class HmrExperimentAttribute : Attribute
	{
	}
}
