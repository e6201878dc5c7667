using System.Linq;
using TinyPG;
using Xunit;

namespace WelmeVio.Tests.LordaRioTests
{
	public class SearchQueryParserTests
	{
		private static ParseTree Parse(string query)
		{
			return new Parser(new Scanner()).Parse(query);
		}

		[Fact]
		public void FieldsWordsAndBracketsParseWithoutErrors()
		{
			ParseTree tree = Parse("from:alice AND subject:(budget OR report) AND -has:attachment AND after:2020-01-31");

			Assert.Empty(tree.Errors);
			ParseNode start = tree.Nodes[0];
			Assert.Equal("Start", start.Text);
			Assert.Equal(TokenType.EOF, start.Nodes.Last().Token.Type);
			Assert.Equal("from: alice AND subject: ( budget OR report ) AND - has:attachment AND after:2020-01-31", tree.Eval());
		}

		[Fact]
		public void AndIsTheOuterLevelSoOrBindsTighter()
		{
			ParseTree tree = Parse("a AND b OR c");

			Assert.Empty(tree.Errors);
			ParseNode and = tree.Nodes[0].Nodes[0];
			Assert.Equal("AndExpr", and.Text);
			ParseNode[] ors = and.Nodes.Where(n => n.Text == "OrExpr").ToArray();
			Assert.Equal(2, ors.Length);
			Assert.Single(ors[0].Nodes);
			Assert.Equal(3, ors[1].Nodes.Count);
		}

		[Theory]
		[InlineData("from:bob)", "Unexpected token ')' found. Expected EOF", 8)]
		[InlineData("(from:bob", "Unexpected token '' found. Expected BRCLOSE", 9)]
		[InlineData("-(from:a OR to:b)", "Unexpected token 'O' found. Expected BRCLOSE", 9)]
		[InlineData("from:", "Unexpected token '' found.", 5)]
		public void BadQueriesGiveAnErrorWhereParsingStopped(string query, string message, int position)
		{
			ParseTree tree = Parse(query);

			ParseError error = tree.Errors.First();
			Assert.Equal(message, error.Message);
			Assert.Equal(position, error.Position);
		}
	}
}
