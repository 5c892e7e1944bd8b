/*
 * Defines the client library's exception hierarchy: a base exception with an optional details
 * string, and subclasses that each supply a fixed Japanese default message for one kind of
 * failure. Most subclasses pass a null inner exception to the base two-argument constructor.
 * NoSuchProject and NoSuchTemplate derive from NoSuchRecord, so a handler for the record exception
 * also catches them. The unauthorized exception parses an authentication challenge value: a regex
 * splits off the first scheme word, ParseParams consumes the remaining name=value pairs one by
 * one, and only the realm value is kept.
 */
using System;
using System.Text.RegularExpressions;

namespace ZalriTra.Pregare {
	/// <summary>
	/// クライアントライブラリの操作に失敗した場合に、操作の種類に依存せず、一般的に発生しうる例外をカバーする基本クラス。
	/// </summary>
	public class PregareException : Exception {
		/// <summary>
		/// Only the three-argument constructor sets this field; every other constructor leaves it
		/// null.
		/// </summary>
		private string details;

		/// <summary>
		/// 例外の詳細メッセージを取得します。
		/// </summary>
		/// <value>HTTP応答の内容。</value>
		public string Details {
			// Returns null unless the instance was built with the three-argument constructor.
			get { return this.details; }
		}

		/// <summary>
		/// 指定されたメッセージを使用して、<see cref="PregareException"/>クラスの新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="message">例外の原因を示すメッセージ。</param>
		public PregareException(string message)
			: base(message) {
		}

		/// <summary>
		/// 指定されたメッセージを使用して、<see cref="PregareException"/>クラスの新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="message">例外の原因を示すメッセージ。</param>
		/// <param name="exc">原因となった例外。</param>
		public PregareException(string message, Exception exc)
			: base(message, exc) {
			// 標準実装でこのクラスはシリアライズ可能となっているが、
			// 追加のフィールドを追加するたびに、実装を追加しなければならないのは効率が悪く、バグの混入を招きやすいので、実装しない
		}

		/// <summary>
		/// 指定されたメッセージおよび詳細メッセージを使用して、<see cref="PregareException"/>クラスの新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="message">例外の原因を示すメッセージ。</param>
		/// <param name="details">マルチバイト文字は含まれない場合に1KBに切り詰められる可能性がある追加情報。</param>
		/// <param name="exc">原因となった例外。</param>
		public PregareException(string message, string details, Exception exc)
			: base(message, exc) {
			// 標準実装でこのクラスはシリアライズ可能となっているが、
			// 追加のフィールドを追加するたびに、実装を追加しなければならないのは効率が悪く、バグの混入を招きやすいので、実装しない

			this.details = details;
		}
	}

	/// <summary>
	/// 入力締めされた月の例外を示す例外。
	/// </summary>
	public class PregareInputClosedMonthException : PregareException {
		/// <summary>
		/// The parameterless constructor uses this default, and the string constructor passes null
		/// as the inner exception, so Details is always null for this type.
		/// </summary>
		private const string EXCEPTION_MESSAGE = "入力締めされた月です。";

		/// <no-doc/>
		public PregareInputClosedMonthException()
			: this(EXCEPTION_MESSAGE) {
		}

		/// <no-doc/>
		public PregareInputClosedMonthException(string messsage)
			: base(messsage, null) {
		}
	}

	/// <summary>
	/// 無効なライセンスを示す例外。
	/// </summary>
	public class PregareInvalidLicenseException : PregareException {
		private const string EXCEPTION_MESSAGE = "ライセンスの有効期限がすぎているか、ライセンスが見つかりませんでした。";

		/// <no-doc/>
		public PregareInvalidLicenseException()
			: this(EXCEPTION_MESSAGE) {
		}

		/// <no-doc/>
		public PregareInvalidLicenseException(string messsage)
			: base(messsage, null) {
		}
	}

	/// <summary>
	/// 指定された操作に必要な権限が不足していることを示す例外。
	/// </summary>
	public class PregareInvalidPermissionException : PregareException {
		private const string EXCEPTION_MESSAGE = "この操作の権限がありません。";

		/// <no-doc/>
		public PregareInvalidPermissionException()
			: this(EXCEPTION_MESSAGE) {
		}

		/// <no-doc/>
		public PregareInvalidPermissionException(string messsage)
			: base(messsage, null) {
		}
	}

	/// <summary>
	/// 指定されたURLに誤りがあることを示す例外。
	/// </summary>
	public class PregareInvalidUrlException : PregareException {
		/// <summary>
		/// The message-and-exception constructor appends exc.Message directly after the message
		/// with no separator; a null exc appends an empty string.
		/// </summary>
		private const string EXCEPTION_MESSAGE = "指定されたＵＲＬに誤りがあります(404)。";

		/// <summary>
		/// <see cref="PregareException"/>クラスの新しいインスタンスを初期化します。
		/// </summary>
		public PregareInvalidUrlException()
			: this(EXCEPTION_MESSAGE, null) {
		}

		/// <summary>
		/// 指定された原因となった例外を使用して、<see cref="PregareException"/>クラスの新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="exc">原因となった例外。</param>
		public PregareInvalidUrlException(Exception exc)
			: this(EXCEPTION_MESSAGE, exc) {
		}

		/// <summary>
		/// 指定されたメッセージを使用して、<see cref="PregareException"/>クラスの新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="messsage">例外の原因を示すメッセージ。</param>
		public PregareInvalidUrlException(string messsage)
			: this(messsage, null) {
		}

		/// <summary>
		/// 指定されたメッセージおよび原因となった例外を使用して、<see cref="PregareException"/>クラスの新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="messsage">例外の原因を示すメッセージ。</param>
		/// <param name="exc">原因となった例外。</param>
		public PregareInvalidUrlException(string messsage, Exception exc)
			: base(messsage + (exc == null ? "" : exc.Message), exc) {
		}
	}

	/// <summary>
	/// 指定されたログインIDとパスワードの組に一致する情報が見つからなかったことを示す例外。
	/// </summary>
	public class PregareInvalidUserException : PregareException {
		private const string EXCEPTION_MESSAGE = "ログインIDまたはパスワードが間違っています。";

		/// <no-doc/>
		public PregareInvalidUserException()
			: this(EXCEPTION_MESSAGE) {
		}

		/// <no-doc/>
		public PregareInvalidUserException(string messsage)
			: base(messsage, null) {
		}
	}

	/// <summary>
	/// 指定されたIDに合致する記録がなかったことを示す例外。
	/// </summary>
	public class PregareNoSuchRecordException : PregareException {
		private const string EXCEPTION_MESSAGE = "指定されたレコードが見つかりませんでした。";

		/// <no-doc/>
		public PregareNoSuchRecordException()
			: this(EXCEPTION_MESSAGE) {
		}

		/// <no-doc/>
		public PregareNoSuchRecordException(string messsage)
			: base(messsage, null) {
		}
	}

	/// <summary>
	/// 指定された識別子に合致するプロジェクトがなかったことを示す例外。
	/// </summary>
	public class PregareNoSuchProjectException : PregareNoSuchRecordException {
		/// <no-doc/>
		public PregareNoSuchProjectException()
			: base("指定されたプロジェクトが見つかりませんでした。") {
		}
	}

	/// <summary>
	/// 指定された識別子に合致する計画テンプレートがなかったことを示す例外。
	/// </summary>
	public class PregareNoSuchTemplateException : PregareNoSuchRecordException {
		/// <no-doc/>
		public PregareNoSuchTemplateException()
			: base("指定された計画テンプレートが見つかりませんでした。") {
		}
	}

	/// <summary>
	/// 操作を実行する際に、ログインしている必要がある事を示す例外。
	/// </summary>
	public class PregareNotLoggedInException : PregareException {
		private const string EXCEPTION_MESSAGE = "この操作をするにはログインする必要があります。";

		/// <no-doc/>
		public PregareNotLoggedInException()
			: this(EXCEPTION_MESSAGE) {
		}

		/// <no-doc/>
		public PregareNotLoggedInException(string messsage)
			: base(messsage, null) {
		}
	}

	/// <summary>
	/// プロジェクトがロック中であることを示す例外。
	/// </summary>
	public class PregareProjectLockedException : PregareException {
		private const string EXCEPTION_MESSAGE = "プロジェクトがロックされています。";

		/// <no-doc/>
		public PregareProjectLockedException()
			: this(EXCEPTION_MESSAGE) {
		}

		/// <no-doc/>
		public PregareProjectLockedException(string messsage)
			: base(messsage, null) {
		}
	}

	/// <summary>
	/// 既にチェックアウト中のプロジェクトに対してチェックアウトを行おうとしたことを示す例外。
	/// </summary>
	public class PregareAlreadyCheckedOutException : PregareException {
		/// <no-doc/>
		public PregareAlreadyCheckedOutException()
			: base("プロジェクトはすでにチェックアウトされています。", null) {
		}
	}

	/// <summary>
	/// チェックアウト中にないプロジェクトに対してチェックアウトを行おうとしたことを示す例外。
	/// </summary>
	public class PregareNotCheckedOutException : PregareException {
		/// <no-doc/>
		public PregareNotCheckedOutException()
			: base("プロジェクトがチェックアウトされていません。", null) {
		}
	}

	/// <summary>
	/// 最新計画を持たないプロジェクトに対して処理を行おうとしたことを示す例外。
	/// </summary>
	public class PregareNoLatestScheduleException : PregareException {
		/// <no-doc/>
		public PregareNoLatestScheduleException()
			: base("プロジェクトに最新計画が存在しません。", null) {
		}
	}

	/// <summary>
	/// 証明書の検証に失敗したことを示す例外。
	/// </summary>
	public class PregareTrustFailuerException : PregareException {
		/// <summary>
		/// The four-argument overload takes the exception before the message, which is the reverse
		/// of the base constructor's order.
		/// </summary>
		private const string EXCEPTION_MESSAGE = "セキュリティ証明書に問題があります。";

		/// <no-doc/>
		public PregareTrustFailuerException()
			: base(EXCEPTION_MESSAGE, null) {
		}

		/// <no-doc/>
		public PregareTrustFailuerException(Exception exc)
			: base(EXCEPTION_MESSAGE, exc) {
		}

		/// <no-doc/>
		public PregareTrustFailuerException(string messsage)
			: base(messsage, null) {
		}

		/// <no-doc/>
		public PregareTrustFailuerException(Exception exc, string messsage)
			: base(messsage, exc) {
		}
	}

	/// <summary>
	/// 認証が必要なリソースへのアクセスが失敗したことを示す例外。
	/// </summary>
	public class PregareUnauthorizedException : PregareException {
		private const string EXCEPTION_MESSAGE = "アクセスが許可されていません(401)。";
		/// <summary>
		/// Stored as given and dereferenced by Host, so it must be non-null for Host to work.
		/// </summary>
		private readonly Uri uri;
		private readonly string challenge;
		/// <summary>
		/// Set only when the challenge matches the scheme pattern; otherwise it stays null.
		/// </summary>
		private readonly string scheme;
		/// <summary>
		/// Stays null if the challenge has no scheme match or no realm parameter.
		/// </summary>
		private readonly string realm;

		/// <summary>
		/// 認証が必要なリソースのURIを取得します。
		/// </summary>
		public Uri Uri {
			get { return this.uri; }
		}

		/// <summary>
		/// 認証が必要なリソースへのアクセスを試みた際に指定したホスト名を取得します。サーバのHostヘッダの値とは必ずしも一致しません。
		/// </summary>
		public string Host {
			// Reads uri.Host, so this throws if the exception was constructed with a null uri.
			get { return this.uri.Host; }
		}

		/// <summary>
		/// 利用可能なスキーマのうち、サーバにより適切であると判断されたスキーマを取得します。
		/// </summary>
		public string Scheme {
			get { return this.scheme; }
		}

		/// <summary>
		/// 認証が必要なリソースが所属する、異なる認証が要求されうる範囲を表す文字列を取得します。
		/// </summary>
		public string Realm {
			get { return this.realm; }
		}

		/// <summary>
		/// Realmプロパティの代わりに使用してください。
		/// </summary>
		[Obsolete("Domainプロパティの代わりに、Realmプロパティを使用してください。")]
		public string Domain {
			// Returns the same value as Realm.
			get { return this.realm; }
		}

		/// <no-doc/>
		public PregareUnauthorizedException(Uri uri, string challenge, Exception exc)
			: base(EXCEPTION_MESSAGE, exc) {
			this.uri = uri;
			this.challenge = challenge;

			// Match first scheme and parameters
			Regex challengeRegex = new Regex(@"\s*(\w+)\s+(.*)");

			// The pattern is not anchored and needs whitespace after the first word. For `Basic
			// realm="x"` the scheme is "Basic" and group 2 is `realm="x"`. A bare "Negotiate" does
			// not match, so scheme and realm stay null. A null challenge throws here.
			Match m = challengeRegex.Match(challenge);
			if (m.Success) {
				this.scheme = m.Groups[1].Value;

				// Parse about realm and other parameters
				System.Collections.Specialized.NameValueCollection challengeParams =
					ParseParams(m.Groups[2].Value);

				// NameValueCollection's indexer returns null when the key is absent and joins
				// repeated values with commas. The default collection compares keys
				// case-insensitively, so "Realm" also matches.
				this.realm = challengeParams["realm"];
			}
		}

		/// <summary>
		/// 認証要求ヘッダフィールドの値を解析し、names/values dictionaryに変換します。
		/// </summary>
		/// <param name="s">解析したい認証要求ヘッダフィールドの値。</param>
		/// <returns>解析した結果得られたデータの一覧。</returns>
		public static System.Collections.Specialized.NameValueCollection
			ParseParams(string s) {
			// Repeated names are added again rather than overwritten, so every occurrence is kept
			// under one key.
			System.Collections.Specialized.NameValueCollection result =
				new System.Collections.Specialized.NameValueCollection();

			// Each successful match replaces s with the unparsed tail, so the loop ends when s is
			// empty or when neither pattern matches at its start. In that case the remaining text
			// is dropped. A null s throws on Length.
			while (s.Length > 0) {
				// Match quoted parameters
				Match m = Regex.Match(s, "^\\s*(\\w+)\\s*=\\s*" +
									 "\"([^\"\\\\]*(?:\\\\.[^\"\\\\]*)*)\"" +
									 "\\s*,?\\s*(.*)");
				// The quoted pattern accepts a double-quoted value that may contain
				// backslash-escaped characters, including escaped quotes.
				if (m.Success) {
					string name = m.Groups[1].Value;
					string value = m.Groups[2].Value;

					// Unescape quoted pair
					value = Regex.Replace(value, "\\\\(.)", "$1");

					// Group 3 is everything after the optional comma and surrounding whitespace.
					// In the example above s becomes `nonce=xyz`, which the non-quoted branch then
					// consumes, leaving s empty.
					s = m.Groups[3].Value;

					result.Add(name, value);
					// Restarting the loop tries the quoted form first again for the next
					// parameter.
					continue;
				}

				// Match non-quoted parameters
				m = Regex.Match(s, "^\\s*(\\w+)\\s*=\\s*(\\w+)" +
								 "\\s*,?\\s*(.*)");
				// An unquoted value matches only word characters. For `algorithm=MD5-sess` the
				// value is "MD5" and s becomes "-sess", which neither pattern matches, so parsing
				// stops.
				if (m.Success) {
					string name = m.Groups[1].Value;
					string value = m.Groups[2].Value;
					s = m.Groups[3].Value;

					result.Add(name, value);
					continue;
				}

				// Nothing matches, return
				break;
			}

			// Returns an empty collection when s is empty or its first parameter matches neither
			// form.
			return result;
		}
	}

	/// <summary>
	/// 必須フィールドに値が指定されていないことを示す例外。
	/// </summary>
	public class PregareMissingRequiredFieldException : PregareException {
		/// <no-doc/>
		public PregareMissingRequiredFieldException()
			: base("必須フィールドの値が与えらていません。", null) {
		}
	}

	/// <summary>
	/// 無効な使用値である事を示す例外。
	/// </summary>
	public class PregareInvalidFieldValueException : PregareException {
		/// <no-doc/>
		public PregareInvalidFieldValueException(string description)
			: base("属性値が無効です。\r\n" + description, null) {
		}
	}

	/// <summary>
	/// アイテムがほかのユーザによりロックされていることを示す例外。
	/// </summary>
	public class PregareProjectItemLockedException : PregareException {
		/// <no-doc/>
		public PregareProjectItemLockedException()
			: base("プロジェクトアイテムがロックされています。", null) {
		}
	}
}
