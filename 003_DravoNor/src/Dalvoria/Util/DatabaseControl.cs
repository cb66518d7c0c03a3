/*
 * Builds zentenia Entity Framework contexts over Npgsql from the settable properties and runs
 * caller work through DBAccess, which reuses the context of a given SqlParam or else hands the
 * work to the base class's InvokeAndDispose.
 */
using System;
using System.Data.Entity.Core.EntityClient;
using DravoNor.ZENTENIA.SmartBusinessProvider.Model.EF;

namespace Dalvoria.Util
{
    /// <summary>
    /// zentenia データベース (PostgreSQL / Npgsql) へのアクセス
    /// </summary>
    public class DatabaseControl : NpgsqlControl<zenteniaEntities>
    {
        /// <summary>EF モデルのメタデータ (res://*/…csdl|ssdl|msl)</summary>
        public string MetaData { get; set; }

        /// <summary>接続先サーバー</summary>
        public string Server { get; set; }

        /// <summary>Npgsql の接続文字列</summary>
        public string ConnectionString { get; set; }

        public DatabaseControl()
        {
        }

        protected override zenteniaEntities CreateContext()
        {
            // MetaData and ConnectionString are read here whenever a context is built, so both
            // must be set first; the provider is fixed to Npgsql.
            var builder = new EntityConnectionStringBuilder
            {
                Provider = "Npgsql",
                ProviderConnectionString = ConnectionString,
                Metadata = MetaData
            };
            return new zenteniaEntities(builder.ToString());
        }

        /// <summary>
        /// データベース処理を実行する
        /// </summary>
        /// <param name="action">処理</param>
        /// <param name="param">実行中の処理のパラメータ (指定時はそのコンテキストで実行する)</param>
        public void DBAccess(Action<SqlParam<zenteniaEntities>> action, SqlParam<zenteniaEntities> param = null)
        {
            // The action is wrapped as a function that returns null, so both overloads share one
            // path.
            DBAccess<object>(p => { action(p); return null; }, param);
        }

        /// <summary>
        /// データベース処理を実行し、結果を返す
        /// </summary>
        /// <param name="func">処理</param>
        /// <param name="param">実行中の処理のパラメータ (指定時はそのコンテキストで実行する)</param>
        public TR DBAccess<TR>(System.Func<SqlParam<zenteniaEntities>, TR> func, SqlParam<zenteniaEntities> param = null)
        {
            // A non-null param means the call is nested in work already running, so the function
            // runs on that same SqlParam and its context instead of a new one.
            return param != null ? func(param) : InvokeAndDispose<TR>(p => func(p));
        }
    }
}
