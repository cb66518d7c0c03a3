using System.Data.Entity;

namespace Dalvoria.Util
{
    /// <summary>
    /// EF コンテキストを呼び出しごとに作成・接続し、処理後に破棄する
    /// </summary>
    /// <typeparam name="TCtx">EF コンテキスト</typeparam>
    public abstract class NpgsqlControl<TCtx> where TCtx : DbContext
    {
        /// <summary>
        /// コンテキストを受け取る処理
        /// </summary>
        public delegate TResult Func<in TArg, out TResult>(TArg arg);

        /// <summary>
        /// 処理に渡すパラメータ
        /// </summary>
        public class SqlParam<T>
        {
            /// <summary>接続済みのコンテキスト</summary>
            public T Ctx { get; set; }
        }

        /// <summary>
        /// 新しいコンテキストを作成する
        /// </summary>
        protected abstract TCtx CreateContext();

        /// <summary>
        /// コンテキストを作成して接続を開き、処理を実行して破棄する
        /// </summary>
        /// <param name="func">処理</param>
        /// <returns>処理の戻り値</returns>
        public TR InvokeAndDispose<TR>(Func<SqlParam<TCtx>, TR> func)
        {
            using (TCtx ctx = CreateContext())
            {
                // 生の SQL やラージオブジェクトは開いた接続を使うため、先に開いておく
                ctx.Database.Connection.Open();
                return func(new SqlParam<TCtx> { Ctx = ctx });
            }
        }
    }
}
