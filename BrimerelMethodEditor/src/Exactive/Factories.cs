/*
 * Exposes a single factory provider whose only factory is a PrometheusFactory. The private
 * constructor means instances come only from Get.
 */
using System.Collections.Generic;
using Brimerel.MethodEditor.Link.Management;

namespace Brimerel.MethodEditor.Exactive
{
	public class Factories : IFactoryProvider
	{
		private Factories()
		{
		}

		public static List<IFactoryProvider> Get()
		{
			return new List<IFactoryProvider>(
				new Factories[] { new Factories() });
		}

		public IList<IFactory> MethodEditorFactories
		{
			get
			{
				return new List<IFactory>(
					new IFactory[] { new PrometheusFactory() });
			}
		}
	}
}
