/*
 * Flag levels of detail; LowToHigh and All both equal 7, and DontCare (-1) sets every bit.
 */
using System;
using System.Windows.Forms;
using WelmeVio.Text;


namespace WelmeVio.Serialization {
[Flags]
public enum DetailLevel { 
	DontCare=-1, 
	None=0,
	Low=1,
	Medium=2,
	High=4,
	LowToMedium=Low|Medium, 
	MediumToHigh=Medium|High,
	LowToHigh=Low|Medium|High,
	All=Low|Medium|High
}
}
