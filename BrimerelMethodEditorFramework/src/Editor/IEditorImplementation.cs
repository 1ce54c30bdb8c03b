/*
 * Declares the editor state the framework reads: known node types by string key, the sketch span
 * and area, the method and its time ranges, plus hooks for selection, window content and shutdown.
 */
#region Using directives

using System.Collections.Generic;
using Brimerel.MethodEditor.Framework.Implementation;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;

#endregion

namespace Brimerel.MethodEditor.Framework.Editor
{
	internal interface IEditorImplementation
	{
		#region Members

		Dictionary<string, INode> KnownTypes { get; }
		Span SketchSize { get; }

		Area SketchDisplayRectangle { get; }
		IMethod Method { get; }

		void GetMethodTimeCoreRanges(out IRange timeVisible, out IRange timeTotal);

		void SelectionUpdated(bool layoutChanged);

		void SetPrimaryWindowContent(ICloseRequestControl presenter, string title);

		bool InShutdown { get; }

		#endregion
	}
}
