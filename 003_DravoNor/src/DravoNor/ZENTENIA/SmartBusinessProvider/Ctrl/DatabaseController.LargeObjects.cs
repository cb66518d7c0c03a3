/*
 * Reads and removes PostgreSQL large objects, such as images, through the Npgsql large object
 * manager that CreateLom returns for a context. GetData streams an object to a callback in chunks
 * of at most bufsize bytes. The context-free DeleteData gets a context through DBAccess, opens a
 * transaction and calls the overload that unlinks the object by its numeric id.
 */
using Dalvoria.Util;
using DravoNor.ZENTENIA.SmartBusinessProvider.Model;
using DravoNor.ZENTENIA.SmartBusinessProvider.Model.EF;
using Npgsql;
using System;
using System.Data.Entity;
using System.IO;

namespace DravoNor.ZENTENIA.SmartBusinessProvider.Ctrl
{
    /// <summary>
    /// DBアクセスコントローラを操作する
    /// </summary>
    internal partial class DatabaseController : DatabaseControl
    {
        private static string QRCODE_NAME = "QRコード";

        /// <summary>
        /// 大きなオブジェクト（画像など）をDBから取得する。
        /// </summary>
        private void GetData(zenteniaEntities ctx, int loid, Action<Byte[]> readBinary, int bufsize)
        {
            // StreamのインスタンスをNpgsqlLargeObjectStreamより取得する
            NpgsqlLargeObjectStream stream = CreateLom(ctx).OpenRead((uint)loid);

            // Streamのシーク位置設定 位置を先頭に設定
            stream.Seek(0, SeekOrigin.Begin);

            // 読み込みバイト数取得
            int readSize = bufsize;

            // ストリームの大きさがバッファのサイズより小きい場合はストリームの大きさをバッファに指定
            if (stream.Length > bufsize)
            {
                readSize = bufsize;
            }
            else
            {
                // The first chunk is the whole object when it fits in bufsize; a zero-length
                // object gives one empty array to readBinary and no further reads.
                readSize = Convert.ToInt32(stream.Length);
            }

            // バイト型配列
            Byte[] buffer = new Byte[readSize]; //バッファ配列

            // ストリームから配列に設定
            stream.Read(buffer, 0, readSize);

            readBinary(buffer);

            // ストリームの大きさ - 読み込み済みのバイト数分ループ
            for (; Convert.ToInt32(stream.Length) - readSize > 0; readSize += bufsize)
            {
                // 読み込むバイト数を設定する
                int readCountSize = 0;

                // 読み込みサイズ計算
                if (Convert.ToInt32(stream.Length) - readSize > bufsize)
                {
                    // readSize counts bytes already handed over; e.g. length 2500 and bufsize 1000
                    // give chunks of 1000, 1000 and 500, and the loop stops once readSize reaches
                    // 3000.
                    readCountSize = bufsize;
                }
                else
                {
                    //ストリーム長（全体）－　読み込み済みバイト計
                    readCountSize = Convert.ToInt32(stream.Length) - readSize;
                }

                // バッファサイズ指定
                buffer = new Byte[readCountSize]; //バッファ配列

                // ストリームから配列に設定
                stream.Read(buffer, 0, readCountSize);

                // Each chunk is a freshly allocated array, so readBinary may keep the buffer it
                // receives.
                readBinary(buffer);
            }

            // Steremを閉じる
            stream.Close();
        }

        /// <summary>
        /// 大きなオブジェクト（画像など）をDBから削除する
        /// </summary>
        private void DeleteData(int loid)
        {
            // Passing null makes DBAccess run this in a new context rather than one already in
            // use.
            DBAccess(p =>
            {
                // PostgreSQL large object operations through Npgsql must run inside a transaction,
                // so the unlink happens within this scope and is committed with it.
                using (var tran = p.Ctx.Database.BeginTransaction())
                {
                    DeleteData(p.Ctx, loid);
                    // Commit runs only after Unlink returns; if Unlink throws, the using block
                    // disposes the transaction without committing.
                    tran.Commit();
                }
                return;
            }, null);
        }

        /// <summary>
        /// 大きなオブジェクト（画像など）をDBから削除する
        /// </summary>
        private void DeleteData(zenteniaEntities ctx, int loid)
        {
            // unlink
            CreateLom(ctx).Unlink((uint)loid);
        }
    }
}
