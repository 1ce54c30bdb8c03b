namespace Brimerel.MethodEditor.Generic
{
	using System;

	using Link.Data;

	using Prometheus.Data;

	/// <summary>
	/// Tune information reference with the instrument type, tune items and source and mode flags.
	/// </summary>
	public interface IPrometheusTuneInformationReference : ITuneInformationReference, IEquatable<ITuneInformationReference>
	{
		/// <summary>
		/// Gets the present.
		/// </summary>
		Prometheus.TuneDataPresence Present { get; }

		/// <summary>
		/// Gets the type of the instrument.
		/// </summary>
		InstrumentType InstrumentType { get; }

		/// <summary>
		/// Gets a value indicating whether [appi].
		/// </summary>
		bool Appi { get; }

		/// <summary>
		/// Gets a value indicating whether APCI is set.
		/// </summary>
		bool Apci { get; }

		/// <summary>
		/// Gets a value indicating whether [protein mode].
		/// </summary>
		bool ProteinMode { get; }

		/// <summary>
		/// Gets a value indicating whether [bio pharma mode].
		/// </summary>
		bool BioPharmaMode { get; }
	}
}
