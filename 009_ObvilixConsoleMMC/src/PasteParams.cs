/*
 * Groups paste arguments in one struct: a handler delegate, the origin task, workstations to add,
 * a flag to delete the origin task, and the drag-and-drop verb.
 */
using System;
using System.Collections.Generic;
using Microsoft.ManagementConsole;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
	struct PasteParams
	{
		public TaskNodeBase.OnPasteHandlerDelegate onPasteHandlerDel;
		public TaskId originTaskId;
		public List<WorkstationInfo> newWksToAdd;
		public bool bDeleteOriginTaskWhenDone;
        public DragAndDropVerb pasteType;
	}
}
