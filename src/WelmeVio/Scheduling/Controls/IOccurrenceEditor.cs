/*
 * Internal contract for editors that get and set an Occurrence and expose a Changed event.
 */
using System;
using System.Windows.Forms;


namespace WelmeVio.Scheduling.Controls {
internal interface IOccurrenceEditor {
	Occurrence Occurrence { get; set; }
	event EventHandler Changed;
}
}
