// MassToleranceModeMapping: the mass tolerance modes written to methods, found by mode name or by unit.
using System;
using System.Collections.Generic;

namespace Brimerel.MethodEditor.Generic
{
	/// <summary>
	/// Maps the mode names stored in methods and the units of the tolerance editor to their
	/// <see cref="MassToleranceMode"/>. "default" stands for the instrument default and implies the
	/// value 0; "ppm" and "mmu" carry their value in a separate element.
	/// </summary>
	class MassToleranceModeMapping
	{
		private static readonly MassToleranceModeMapping m_instance = new MassToleranceModeMapping();

		private readonly List<MassToleranceMode> m_modes = new List<MassToleranceMode>
		{
			new MassToleranceMode("default", "default", 0m),
			new MassToleranceMode("ppm", "ppm", null),
			new MassToleranceMode("mmu", "mmu", null)
		};

		private MassToleranceModeMapping()
		{
		}

		/// <summary>
		/// Gets the single instance.
		/// </summary>
		public static MassToleranceModeMapping Instance
		{
			get { return m_instance; }
		}

		/// <summary>
		/// Finds the mode with the given name, as stored in a method (exact match).
		/// </summary>
		/// <returns><see langword="true"/> when the name is known.</returns>
		public bool FromName(string name, out MassToleranceMode mode)
		{
			return Find(m => string.Equals(m.Name, name, StringComparison.Ordinal), out mode);
		}

		/// <summary>
		/// Finds the mode of the given unit text (case is ignored).
		/// </summary>
		/// <returns><see langword="true"/> when the unit belongs to a mode.</returns>
		public bool FromUnit(string unit, out MassToleranceMode mode)
		{
			return Find(m => string.Equals(m.Unit, unit, StringComparison.OrdinalIgnoreCase), out mode);
		}

		private bool Find(Predicate<MassToleranceMode> match, out MassToleranceMode mode)
		{
			int index = m_modes.FindIndex(match);
			mode = (index < 0) ? default(MassToleranceMode) : m_modes[index];
			return index >= 0;
		}
	}
}
