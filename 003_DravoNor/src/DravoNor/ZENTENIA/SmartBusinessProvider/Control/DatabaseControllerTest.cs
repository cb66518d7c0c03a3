/*
 * Checks the database controller's operations one by one, each wrapped in a method that returns a
 * boolean instead of throwing. Every method calls getDbServer for its own controller, so each
 * check saves and reloads the settings and opens a new connection; nothing is shared between
 * calls. Query checks report true only when the result is non-null and, for lists, non-empty.
 * Update, add and delete checks report true when the call finishes without an exception. A few
 * Base methods have no try block and pass exceptions to their caller.
 */
using System;
using System.Collections.Generic;
using DravoNor.ZENTENIA.Util;
using DravoNor.ZENTENIA.SmartBusinessProvider.Ctrl;
using DravoNor.ZENTENIA.SmartBusinessProvider.Util;
using DravoNor.ZENTENIA.SmartBusinessProvider.Model;
using DravoNor.ZENTENIA.SmartBusinessProvider.Control;

namespace DravoNor.ZENTENIA.SmartBusinessProvider.Control
{
	public class DatabaseControllerTest
	{
		private static App app = new App();
		/// <summary>
		/// データベースコントローラを作成し、コネクションの確認を行います。
		/// 設定IPアドレスが存在するか、データベースへ接続が可能か確認します。
		/// </summary>
		/// <returns>コネクション確立DBコントローラ</returns>
		private DatabaseController getDbServer()
		{
			// Builds a controller and returns it only after two stages succeed: deriving a
			// connection string and accessing the database. Any exception in either stage is
			// swallowed and turns into a null return, so callers get no error detail.
			DatabaseController dbServer = new DatabaseController();
			dbServer.Server = "192.168.148.230";

			try
			{
				// The settings are saved with this server and then loaded back, and the connection
				// string is taken from the loaded settings. Reordering the save and load calls
				// changes which server the connection string is built from.
				DatabaseSettings setting = new DatabaseSettings();
				setting.Server = dbServer.Server;
				setting.SaveSettings();
				setting.LoadSettings();
				dbServer.ConnectionString = setting.ConnectionString;
			}
			catch
			{
				// The bare catch also takes non-Exception throws, and the access step is then not
				// attempted.
				return null;
			}

			try
			{
				// The controller is returned only if this access succeeds, so a non-null result
				// has passed at least one access attempt.
				dbServer.Access();
			}
			catch (Exception)
			{
				return null;
			}
			return dbServer;
		}

		/// <summary>
		/// ユーザーログイン処理テスト
		/// </summary>
		/// <param name="id">ユーザーID</param>
		/// <param name="password">パスワード</param>
		/// <returns>ui確認結果</returns>
		public bool Login(string id, string password)
		{
			// If getDbServer returned null, the Login call below throws NullReferenceException
			// inside the try, and the method reports false.
			DatabaseController wDBServer = getDbServer();

			try
			{
				//ログイン
				if (wDBServer.Login(id, password) != null)
				{
					// Any non-null login result counts as success; its contents are not checked.
					return true;
				}
			}
			catch (Exception)
			{
				return false;
			}
			// Reached when Login returns null, meaning no match was found for the id and password.
			return false;
		}

		/// <summary>
		/// ユーザー一覧取得テスト
		/// </summary>
		/// <param name="role">役割</param>
		/// <returns>結果</returns>
		public bool GetUserList(int role)
		{
			DatabaseController wDBServer = getDbServer();

			try
			{
				List<UserEntity> users = wDBServer.GetUserList(role);

				// Null and empty both give false. For example, zero users returns false and three
				// users returns true. The same rule is used by every list check in this class that
				// tests for null.
				if ((users != null) && (users.Count > 0))
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// 業務一覧取得テスト
		/// </summary>
		/// <param name="role">役割</param>
		/// <param name="userId">ユーザーID</param>
		/// <returns>結果</returns>
		public bool GetBusinessList(int role, string userId)
		{
			DatabaseController wDBServer = getDbServer();

			try
			{
				// role and userId are passed on unchanged; this method applies no filtering of its
				// own.
				List<BusinessEntity> businesses = wDBServer.GetBusinessList(role, userId);

				if ((businesses != null) && (businesses.Count > 0))
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}
		
		/// <summary>
		/// エレメント一覧取得テスト
		/// </summary>
		/// <param name="businessId">業務ID</param>
		/// <returns>結果</returns>
		public bool GetElementList(int businessId)
		{
			DatabaseController wDBServer = getDbServer();

			try
			{
				List<ElementEntity> elements = wDBServer.GetElementList(businessId);

				if ((elements != null) && (elements.Count > 0))
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// レコード一覧取得テスト
		/// </summary>
		/// <param name="businessId">業務ID</param>
		/// <param name="recordIdList">レコードIDリスト</param>
		/// <returns>結果</returns>
		public bool GetRecordList(int businessId, List<int> recordIdList = null)
		{
			// recordIdList defaults to null and is passed to the controller as it stands. What
			// null selects is decided by GetRecordList, not here.
			DatabaseController wDBServer = getDbServer();

			try
			{
				List<RecordEntity> records = wDBServer.GetRecordList(businessId,recordIdList);

				if ((records != null) && (records.Count > 0))
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// レコードID取得テスト
		/// </summary>
		/// <param name="elementIds">エレメントID</param>
		/// <returns>結果</returns>
		public bool GetRecordIds(List<int> elementIds)
		{
			DatabaseController wDBServer = getDbServer();

			try
			{
				List<int> recordIds = wDBServer.GetRecordIds(elementIds);

				if ((recordIds != null) && (recordIds.Count > 0))
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// レコード数取得テスト
		/// </summary>
		/// <returns>結果</returns>
		public bool GetRecordCount()
		{
			DatabaseController wDBServer = getDbServer();

			try
			{
				// The result is true whenever the call returns without throwing, so a count of 0
				// still gives true.
				int count = wDBServer.GetRecordCount();

				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// レコードの最大値取得テスト
		/// </summary>
		/// <returns>結果</returns>
		public bool GetRecordMax()
		{
			DatabaseController wDBServer = getDbServer();

			try
			{
				// As with GetRecordCount, any returned value, including 0 or a negative one, gives
				// true.
				int max = wDBServer.GetRecordMax();

				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// フォーム一覧取得テスト
		/// </summary>
		/// <returns>結果</returns>
		public bool GetFormList(int businessId)
		{
			DatabaseController wDBServer = getDbServer();

			try
			{
				List<FormEntity> forms = wDBServer.GetFormList(businessId);

				if ((forms != null) && (forms.Count > 0))
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// フォームオリジナル情報取得テスト
		/// </summary>
		/// <returns>結果</returns>
		public bool GetOriginalForm(int formId)
		{
			DatabaseController wDBServer = getDbServer();

			try
			{
				OriginalFormEntity original = wDBServer.GetOriginalForm(formId);

				// The form check tests only for a non-null entity; its fields are not inspected.
				if (original != null)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			catch (Exception)
			{
				return false;
			}

		}

		/// <summary>
		/// 印刷設定情報取得テスト
		/// </summary>
		/// <returns>結果</returns>
		public bool IsInsertPrintSetting(int formId)
		{
			DatabaseController wDBServer = getDbServer();

			try
			{
				// The controller's own boolean is returned directly. A false result therefore
				// means either that the controller answered false or that an exception occurred,
				// and the two cases cannot be told apart.
				return wDBServer.IsInsertPrintSetting(formId);
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// 表示項目取得テスト
		/// </summary>
		/// <param name="businessId">業務ID</param>
		/// <returns>結果</returns>
		public bool GetDisplayItem(int businessId)
		{
			DatabaseController wDBServer = getDbServer();

			try
			{
				List<DisplayItemEntity> displayItems = wDBServer.GetDisplayItem(businessId);

				if ((displayItems != null) && (displayItems.Count > 0))
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// 表示項目差分比較テスト
		/// </summary>
		/// <param name="businessId">業務ID</param>
		/// <param name="list">表示項目リスト</param>
		/// <returns>結果</returns>
		public bool DiffDisplayItems(int businessId, List<DisplayItemEntity> list)
		{
			DatabaseController wDBServer = getDbServer();

			try
			{
				// The same ambiguity applies here: false comes either from the comparison result
				// or from a caught exception.
				return wDBServer.DiffDisplayItems(businessId,list);
			}
			catch (Exception)
			{
				return false;
			}
		}
		
		/// <summary>
		/// 子エレメント取得テスト
		/// </summary>
		/// <param name="elementId">エレメントID</param>
		/// <returns>結果</returns>
		public bool GetSubElement(int elementId)
		{
			DatabaseController wDBServer = getDbServer();

			try
			{
				List<SubElementEntity> subElements = wDBServer.GetSubElement(elementId);

				if ((subElements != null) && (subElements.Count > 0))
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// 業務更新テスト
		/// </summary>
		/// <param name="business">業務Entity</param>
		/// <returns>結果</returns>
		public bool UpdateBusiness(BusinessEntity business)
		{
			try
			{
				// getDbServer is called inside the try, so a failed connection shows up as a
				// caught NullReferenceException and gives false.
				getDbServer().UpdateBusiness(business);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// 業務削除テスト
		/// </summary>
		/// <param name="businessId">業務ID</param>
		/// <returns>結果</returns>
		public bool DeleteBusiness(int businessId)
		{
			try
			{
				getDbServer().DeleteBusiness(businessId);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// 業務追加テスト
		/// </summary>
		/// <param name="business">業務Entity</param>
		/// <param name="userId">ユーザーID</param>
		/// <returns>結果</returns>
		public bool AddBusiness(BusinessEntity business,string userId,List<ElementEntity> elements, List<RecordEntity> records, List<BusinessUserEntity> businessUsers )
		{
			try
			{
				// All five arguments are forwarded unchanged. Success means only that AddBusiness
				// did not throw.
				getDbServer().AddBusiness(business, userId, elements, records, businessUsers);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
		
		/// <summary>
		/// フォーム更新テスト
		/// </summary>
		/// <param name="form">フォームEntity</param>
		/// <param name="filePath">ファイルバス(XPSまたはXML)</param>
		/// <returns>結果</returns>
		public bool UpdateForm(FormEntity form, OriginalFormEntity original, string filePath)
		{
			try
			{
				// filePath is forwarded as given; this method does not check whether the file
				// exists.
				getDbServer().UpdateForm(form, original, filePath);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// フォーム削除テスト
		/// </summary>
		/// <param name="form">フォームEntity</param>
		/// <returns>結果</returns>
		public bool DeleteForm(FormEntity form)
		{
			try
			{
				getDbServer().DeleteForm(form);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// 表示項目の更新テスト
		/// </summary>
		/// <param name="list">更新する表示項目</param>
		/// <returns>結果</returns>
		public bool UpdateDisplayItem(List<DisplayItemEntity> list)
		{
			try
			{
				getDbServer().UpdateDisplayItem(list);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// 出力設定の削除テスト
		/// </summary>
		/// <param name="outputId">削除する外部出力ID</param>
		/// <returns>結果</returns>
		public bool DeleteOutputSetting(int outputId)
		{
			try
			{
				getDbServer().DeleteOutputSetting(outputId);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// バイナリ挿入テスト
		/// </summary>
		/// <param name="getBinary">バイナリ取得メソッド</param>
		/// <returns>結果</returns>
		public bool InsertData(Func<byte[]> getBinary)
		{
			try
			{
				// The delegate is passed on without being called here, so when the binary is
				// produced and how often is up to the controller's InsertData.
				getDbServer().InsertData(getBinary);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public bool BaseExistUserId(string id)
		{
			DatabaseController wDatubaseController = getDbServer();

			try
			{
				// The existence answer is returned directly, so a missing id and an exception both
				// give false.
				return wDatubaseController.ExistUserId(id);
			}
			catch (Exception)
			{
				return false;
			}
		}

		public bool BaseGetUserPassword(string id)
		{
			DatabaseController wDatubaseController = getDbServer();

			try
			{
				// Only nullness is checked; the password contents are never read or compared.
				System.Security.SecureString pass = wDatubaseController.GetUserPassword(id);
				if (null != pass)
				{
                    return true;
                }
				return false;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public bool BaseGetBusinessAutorityList(int businessId)
		{
			DatabaseController wDatubaseController = getDbServer();

			try
			{
				List<BusinessUserEntity> users = wDatubaseController.GetBusinessAutorityList(businessId);

				// There is no null check, so a null list throws NullReferenceException, which is
				// caught and gives false. The end result matches the explicit null test used by
				// the earlier list checks.
				if (users.Count > 0)
				{
					return true;
				}
				return false;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public bool BaseIsBusinessAutority(string userID, int businessID)
		{
			// There is no try block, so any exception, including the NullReferenceException from a
			// failed connection, reaches the caller.
			return getDbServer().IsBusinessAutority(userID, businessID);
		}

		public bool BaseIsConfigurationForm(int businessId)
		{
			// Like BaseIsBusinessAutority, this has no exception handling; the controller's answer
			// or its exception goes straight to the caller.
			return getDbServer().IsConfigurationForm(businessId);
		}

		public bool BaseIsRegistedForm(int businessId)
		{
			// Exceptions propagate here in the same way as in BaseIsConfigurationForm.
			return getDbServer().IsRegistedForm(businessId);
		}

		public bool BaseExistForm(int formId)
		{
			// Exceptions propagate here in the same way as in BaseIsConfigurationForm.
			return getDbServer().ExistForm(formId);
		}

		public bool BaseGetFormList(int businessId)
		{
			DatabaseController wDatubaseController = getDbServer();

			try
			{
				List<FormEntity> form  = wDatubaseController.GetFormList(businessId);

				// This matches GetFormList above, except that a null list is handled through the
				// caught exception rather than an explicit test.
				if (form.Count > 0)
				{
					return true;
				}
				return false;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public bool BaseisElementData(List<int> subElementIds)
		{
			// With no try block, a connection failure or a controller exception propagates to the
			// caller.
			return getDbServer().isElementData(subElementIds);
		}

		public bool BaseGetOutputSetting(int businessId, int outputId)
		{
			// The retrieval is outside the try, so its exceptions propagate. Only the Count test
			// below is guarded, and that guard catches a null list.
			List<OutputSettingEntity> oSettings  = getDbServer().GetOutputSetting(businessId,outputId);
			try
			{

			if (oSettings.Count > 0)
			{
				return true;
			}
			return false;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public bool BaseAddUser(UserEntity user, string password)
		{
			DatabaseController wDatubaseController = getDbServer();

			try
			{
				// The password travels as a plain string here, unlike the SecureString returned by
				// GetUserPassword.
				wDatubaseController.AddUser(user,password);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public bool BaseUpdateUser(UserEntity user, string password)
		{
			DatabaseController wDatubaseController = getDbServer();

			try
			{
				wDatubaseController.UpdateUser(user,password);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public bool BaseDeleteUser(List<UserEntity> users)
		{
			DatabaseController wDatubaseController = getDbServer();

			try
			{
				// The whole list is handed over in one call; success means DeleteUser did not
				// throw.
				wDatubaseController.DeleteUser(users);
				return true;
			}
			catch(Exception)
			{
                return false;
			}
		}

		public bool BaseDeleteRecord(int businessId)
		{
			DatabaseController wDatubaseController = getDbServer();

			try
			{
				// A delete that finishes but returns an empty list gives false. For example, an
				// empty returned list gives false and a list with two ids gives true.
				List<int> elements  = wDatubaseController.DeleteRecord(businessId);

				if (elements.Count > 0)
				{
					return true;
				}

				return false;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public bool BaseAddRecord(int businessId, string userId, List<ElementEntity> elements, List<RecordEntity> records)
		{
			DatabaseController wDatubaseController = getDbServer();

			try
			{
				
				// The four arguments go to AddRecord in the same order they were received.
				wDatubaseController.AddRecord(businessId,userId,elements,records);

				return true;
				
			}
			catch (Exception)
			{
				return false;
			}		
		}

		public bool BaseUpdateBusinessUser(int businessId, List<BusinessUserEntity> BusinessUsers)
		{
			DatabaseController wDatubaseController = getDbServer();

			try
			{
				// The user list is forwarded as given; an empty list is not treated specially
				// here.
				wDatubaseController.UpdateBusinessUser(businessId,BusinessUsers);

				return true;

			}
			catch (Exception)
			{
				return false;
			}
		}

		public bool BaseAddBusinessUser(BusinessEntity business,string userId,
			 List<ElementEntity> elements, List<RecordEntity> records, List<BusinessUserEntity> businessUsers )
		{
			DatabaseController wDatubaseController = getDbServer();

			try
			{
				// This calls the same AddBusiness controller method as AddBusiness above, but
				// keeps the controller in a local variable that is obtained outside the try.
				wDatubaseController.AddBusiness(business, userId, elements, records, businessUsers);

				return true;

			}
			catch (Exception)
			{
				return false;
			}
		}

		public bool BaseAddForm(FormEntity form, OriginalFormEntity original, string filePath)
		{
			DatabaseController wDatubaseController = getDbServer();

			try
			{
				wDatubaseController.AddForm(form,original,filePath);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public bool BaseEditElement(int businessId, List<ElementEntity> addElements, List<ElementEntity> updElements, List<ElementEntity> delElements)
		{
			DatabaseController wDatubaseController = getDbServer();

			try
			{
				// The add, update and delete lists go to EditElement in a single call.
				wDatubaseController.EditElement(businessId,addElements,updElements,delElements);

				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public bool BaseAddOutputSetting(OutputSettingEntity oSetting, OutputFilesSettingEntity ofSetting = null, OutputFilesSettingEntity ofSettingScan = null)
		{
			DatabaseController wDatubaseController = getDbServer();

			try
			{
				int result  = wDatubaseController.AddOutputSetting(oSetting, ofSetting, ofSettingScan);

				// Only a positive result counts as success. For example, 1 gives true, while 0 or
				// -1 gives false.
				if (result > 0)
				{
					return true;
				}
				return false;
			}
			catch (Exception)
			{
				return false;
			}

		}

		public bool BaseGetData(int loid)
		{
			DatabaseController wDatubaseController = getDbServer();

			try
			{
				byte[] readBinary = new Byte[1];
				// Only nullness is checked, so an empty array still counts as success.
				readBinary = wDatubaseController.GetData(loid);
				if (readBinary != null)
				{
					return true;
				}
				return false;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public bool BaseGetData2(int loid,Action<byte[]> readBinary,int bufsize)
		{
			DatabaseController wDatubaseController = getDbServer();

			try
			{
				// The callback and the buffer size are forwarded without being called here; true
				// means only that GetData returned without throwing.
				wDatubaseController.GetData(loid, readBinary, bufsize);
				return true;

			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
