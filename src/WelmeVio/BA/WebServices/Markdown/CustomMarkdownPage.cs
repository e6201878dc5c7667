/*
 * Markdown view that, after base loading, writes each scope argument's key to the console.
 */
using System;
using ServiceStack.Markdown;

namespace WelmeVio.BA.WebServices.Markdown
{
	public class CustomMarkdownPage : MarkdownViewBase
	{
		public override void OnLoad()
		{
			base.OnLoad();
			foreach (var arg in ScopeArgs)
			{
				Console.WriteLine(arg.Key);
			}
		}
	}
}
