using System;
using System.Collections.Generic;

namespace WelmeVio.GetOpt {

	// ref. https://msdn.microsoft.com/ja-jp/library/seyhszts.aspx

	/// <summary>
	/// abstract GetOpt用例外
	/// </summary>
	[Serializable]
	public abstract class GetOptException : Exception
	{
		/// <summary>
		/// 引数が不正な原因になったフラグ
		/// </summary>
		private string flag;


		/// <summary>
		/// プロテクト コンストラクタ (物理的な対処を伴うエラーに対して利用できる)
		/// </summary>
		/// <remarks>※現在フラグをメッセージにしてエラーチェックしている</remarks>
		/// <param name="flag">引数が不正な原因になったフラグ</param>
		protected GetOptException(string flag) : base(flag)
		{
			this.flag = flag; 
		}


		/// <summary>
		/// 引数が不正な原因となったフラグ取得アクセサ
		/// </summary>
		/// <value>引数が不正な原因となったフラグ</value>
		public string Flag {
			get {
				return flag; 
			} 
		}
	}



	/// <summary>
	/// 許可されてないオプションが与えられたが、不正な呼び出し以外で扱う予定はない
	/// その為、万が一発生させてしまった場合は処理を中止してエラーメッセージを出力する
	/// </summary>
	/// <remarks>
	/// 物理的な運用エラーであり、運用を伴う事でしか修正できない為
	/// </remarks>
	[Serializable]
	public class InvalidOptionException : GetOptException
	{

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="flag">引数が不正な原因になったフラグ</param>
		public InvalidOptionException(string flag) : base(flag)
		{
		}
	}	



	/// <summary>
	/// 引数が足りない
	/// その為、万が一発生させてしまった場合は処理を中止してエラーメッセージを出力する
	/// </summary>
	/// <remarks>
	/// 物理的な運用エラーであり、運用を伴う事でしか修正できない為	
	/// </remarks>
	[Serializable]
	public class MissingArgumentException : GetOptException
	{

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="flag">引数が不正な原因になったフラグ</param>
		public MissingArgumentException(string flag) : base(flag)
		{
		}
	}	




	/// <summary>
	/// Argsの構文を解析する
	/// </summary>
	/// <examples>
    /// <code>
    /// using WelmeVio.GetOpt;
    ///
    /// public class TestCase
    /// {
    ///     public static int Main(string[] args)
    ///     {
    ///         string shortOptions = "ab:c::";
    ///         string[] longOptions = {
    ///             "apple",
    ///             "banana=",
    ///             "chocolate==",
    ///             "durian"
    ///         };
    ///         GetOpt getOpt = new GetOpt(args, shortOptions, longOptions);
    ///         foreach (Opt opt in getOpt) {
    ///             Console.WriteLine("Option '{0}' {1}{2}",
    ///                               opt.Flag, "was specified with argument ",
    ///                               opt.Arg    
    ///             );
    ///         }
    ///         
    ///         foreach (string str in getOpt.GetRemainder()) {
    ///             Console.WriteLine("Remainder: {0}", str);
    ///         }
    ///       
    ///         return 0;
    ///     }
    /// }
    /// </code>
	/// </examples>
	/// <remarks>
	/// <para>このクラスは UNIX の getopt コマンド同様の解析方法を使って、引数であるコマンドライン引数 args を解析する。
	/// 解析が終わった後はリモナインタとして参照可能。取得したい場合は、<see cref="GetRemainder()"/> メソッドを呼ぶ。
	/// リモナインタとして保持した文字列配列を取得する。</para>
	/// </remarks>
	[Serializable]
	public class GetOpt : IEnumerable<Opt>
	{
		/// <summary>
		/// 解析結果を保持するオブジェクト
		/// </summary>
		List<Opt> optList;

		/// <summary>
		/// 解析が終わった後の残りのコマンドライン引数
		/// </summary>
		List<string> remainder;



		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="args">コマンドライン引数</param>
		/// <param name="shortOpts">短いオプションの定義文字列</param>
		public GetOpt(string[] args , string shortOpts) : this(args, shortOpts, new string[] { })
		{

		}



		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="args">コマンドライン引数</param>
		/// <param name="shortOpts">短いオプションの定義文字列</param>
		/// <param name="longOpts">長いオプションの定義配列</param>
		public GetOpt(string[] args, string shortOpts, string[] longOpts)
		{
			List<string> tempOptionList = new List<string>();
			List<string> tempCommandLineOptionList = new List<string>();
			optList = new List<Opt>();
			remainder = new List<string>();

			string prevShortOption = "";
			foreach (char c in shortOpts) {
				string shortOption = "-" + c;

				// Each ':' marks the option before it as needing a value, so "b:" makes -b take
				// one. After a colon, prevShortOption becomes "-:", so a second colon in "c::"
				// registers "-:" rather than -c. A leading ':' is registered as the option "-:".
				if ((c == ':') && (!String.IsNullOrEmpty(prevShortOption))) {
                    tempOptionList.Add(prevShortOption);
				} else {
					tempCommandLineOptionList.Add(shortOption);
				}
				prevShortOption = shortOption;
			}

			foreach (string declaredLongOpt in longOpts) {
				string longOpt = declaredLongOpt;
				// Every long option string must be non-empty, or indexing the last char throws.
				// Only one trailing '=' is stripped, so "chocolate==" is registered as
				// "chocolate=" and needs a value.
				if (longOpt[(longOpt.Length - 1)] == '=')
				{
					longOpt = longOpt.Remove(longOpt.Length-1);
					tempOptionList.Add(longOpt);
				}
				// Long options are stored exactly as written. Since only arguments starting with
				// '-' are parsed as options, a declaration needs its own leading dashes (e.g.
				// "--apple") to ever match.
				tempCommandLineOptionList.Add(longOpt);
			}


			// Parsing does not stop at the first non-option, so options and plain arguments may be
			// mixed. A lone "-" goes to the remainder. Clustered flags like "-ab" are not split
			// and must be declared as written.
			for (int i = 0; i < args.Length; ++i) {
				string currentArg = args[i];
				if ((currentArg.Length >= 2) && (currentArg[0] == '-'))
				{
					// ref. https://msdn.microsoft.com/ja-jp/library/18c2kb1t.aspx
					// 密封クラスなので大丈夫だが、IndexOf()を選択
					if(tempCommandLineOptionList.IndexOf(currentArg) == -1)
					{
						// 許可されてないオプションが与えられた
						throw new InvalidOptionException(currentArg);
					}

					// Options that take no value get an empty string.
					string arg = "";

					if (tempOptionList.IndexOf(currentArg) != -1)
					{
						// 次のフラグを下記のif文を使ってチェックしているので、
						// この値が必ず"-fnv"とか"-a19"になる事は、ないはず

						if (((++i) >= args.Length) || (args[i].Length > 0 && args[i][0] == '-'))
						{
							throw new MissingArgumentException(currentArg);
						}
						arg = args[i];
					}

					// Repeated options are all kept in command-line order.
					optList.Add(new Opt(currentArg, arg));
				}
				else {
					remainder.Add(args[i]);
				}
			}
		}








		/// <summary>
		/// <see cref="IEnumerable{Opt}"/>オーバーライドメソッド
		/// </summary>
		/// <returns><see cref="IEnumerator{Opt}"/>インスタンス</returns>
		public IEnumerator<Opt> GetEnumerator() {
			return optList.GetEnumerator();
		}


		/// <summary>
		/// 非ジェネリックの列挙子を取得する
		/// </summary>
		/// <returns>列挙子</returns>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}



		/// <summary>
		/// 解析して出来たリモナインとコマンドライン引数
		/// </summary>
		/// <returns>文字列配列</returns>
		public List<string> GetRemainder()
		{
			// This returns the internal list itself, so changes made by the caller are seen by
			// this instance.
			return remainder;
		}



		/// <summary>
		/// 指定した引数をフラグに持つオブジェクトを含んでいるか 
		/// </summary>
		/// <param name="s">検索したい文字列</param>
		/// <returns>含んでるか</returns>
		public bool ContainsOpt(string s) {
			// The first occurrence wins when a flag was given more than once.
			foreach (Opt opt in this) {
				if (opt.Flag == s) {
					return true; 
				} 
			}
			return false;
		}


		/// <summary>
		/// 指定した引数をフラグに持つオブジェクトを一致検索する
		/// </summary>
		/// <param name="s">検索したい文字列</param>
		/// <param name="value">見つかった場合の見つけたオブジェクト</param>
		/// <returns>見つかったか</returns>
		public bool LookupOpt(string s, out string value)
		{
			foreach (Opt opt in this) {
				if (opt.Flag == s) {
					value = opt.Arg;
					return true;
				} 
			}
            // An absent flag yields "", the same as a flag given an empty value, so only the
            // return value tells them apart.
            value = "";	
			return false;
		}
	}





	/// <summary>
	/// [GetOpt]クラスが返却するオブジェクトの型
	/// </summary>
	[Serializable]
	public class Opt
	{
		/// <summary>
		/// フラグ
		/// </summary>
		private string flag;

		/// <summary>
		/// 引数
		/// 指定が無ければ空文字列で埋まっている
		/// </summary>
		private string arg;



		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="flag">予め登録されているフラグ</param>
		/// <param name="arg">引数（必須かどうかは予め登録した文字列で区分けしてある）</param>
		public Opt(string flag, string arg)
		{
			this.flag = flag; 
			this.arg = arg;   
		}





		/// <summary>
		/// <see cref="flag"/>にアクセスするプロパティ
		/// </summary>
		/// <value>フラグプロパティ</value>
		public string Flag
		{
			get { return flag; }
		}



		/// <summary>
		/// <see cref="Arg"/>にアクセスするプロパティ
		/// </summary>
		/// <value>引数プロパティ</value>
		public string Arg
		{
			get { return arg; }
		}
	}
}
