/*
 * Opens an XPS document either from a file path or from a stream, and renders its fixed pages to
 * bitmaps. A stream is opened as a Package and registered in PackageStore under a generated URI so
 * XpsDocument can resolve it. GetImage renders a page by laying out the FixedPage, drawing it into
 * a RenderTargetBitmap scaled from 96 dpi, and encoding the result (BMP by default) into a stream.
 * GetPageImage(int) decodes that stream into a frozen BitmapImage and caches it by page index.
 * Clear releases the document, the registered package and the cache, and both Read methods call it
 * before opening.
 */
using DravoNor.ZENTENIA.SmartBusinessProvider.Ctrl;

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;

namespace DravoNor.ZENTENIA.SmartBusinessProvider.Model {
    public class XpsDoc : OpenedDocument {
        public XpsDocument Doc { get; private set; } = null;

        /// <summary>
        /// Divisor for pixel sizing in GetImage: at 144 dpi the rate is 1.5, so an 816x1056 page
        /// becomes 1224x1584 pixels.
        /// </summary>
        public const int Dpi = 96;         // XPS規定: 96固定

        /// <summary>
        /// Default dpi for every image overload: rate 0.75, so an 816x1056 page renders as 612x792
        /// pixels.
        /// </summary>
        private const int LogicalDpi = 72; // 論理Dpiは72固定

        /// <summary>
        /// GetImage writes nothing for a dpi outside MinDpi..MaxDpi, so the stream-returning
        /// overloads then hand back an empty stream.
        /// </summary>
        private const int MinDpi = 72;
        private const int MaxDpi = 1200;

        private const int Mpi = 25400;

        /// <summary>
        /// Maps page index to its decoded image. It is created by ReadFile or ReadStream, so one of
        /// them must run before GetPageSize(int) or GetPageImage(int).
        /// </summary>
        Dictionary<int, BitmapImage> Caches;

        /// <summary>
        /// Set only for stream-opened documents; it is the PackageStore key Clear uses to close and
        /// unregister the package.
        /// </summary>
        private Uri _uri;

        public override void Clear() {
            if ( Doc != null ) {
                Doc.Close();
                Doc = null;
            }
            // ストリームから開いたパッケージを閉じてストアから外す
            if ( _uri != null ) {
                // The null-conditional skips the close when no package is registered under the
                // URI.
                PackageStore.GetPackage(_uri)?.Close();
                PackageStore.RemovePackage(_uri);
                _uri = null;
            }
           
            Caches?.Clear();
        }

        /// <summary>
        /// ファイルからXPSドキュメントを開く
        /// </summary>
        /// <param name="path">XPSドキュメントパス</param>
        /// <exception cref="FileNotFoundException">指定path先が見つからない場合</exception>
        /// <exception cref="XpsException">指定path先のファイルが不正な場合</exception>
        public override void ReadFile(string path)
        {
            // Allocated before Clear runs, so the Clear call below empties this new dictionary
            // rather than a null one.
            Caches = new Dictionary<int, BitmapImage>();

            // Checked outside the try so the caller gets an unwrapped FileNotFoundException, while
            // failures during opening arrive as XpsException.
            if (!File.Exists(path)) {
                throw new FileNotFoundException(path);
            }

            try {
                Clear();

                Doc = new XpsDocument(path, FileAccess.Read);
                OriginalPath = path;

            }catch(Exception e) {
                throw new XpsException("err: Read xps file.", e);
            }
        }

        /// <summary>
        /// ストリームからXPSドキュメントを開く
        /// </summary>
        /// <param name="s">XPS出力されたストリーム</param>
        public void ReadStream(Stream s)
        {
            Caches = new Dictionary<int, BitmapImage>();
            if (s == null)
            {
                throw new ArgumentNullException();
            }
            try
            {
                Clear();
                // A fresh GUID per call keeps each stream package on its own URI, so several can
                // sit in PackageStore at once.
                _uri = new Uri("path://" + Guid.NewGuid().ToString() + ".xps");
                Package p = Package.Open(s, FileMode.Open, FileAccess.Read);

                // Registration must come before the XpsDocument constructor, which locates the
                // package through this URI.
                PackageStore.AddPackage(_uri, p);

                XpsDocument doc = new XpsDocument(p, CompressionOption.NotCompressed, _uri.AbsoluteUri);
                // The sequence is read before Doc is assigned, so a package that fails here leaves
                // Doc null (Clear already reset it) and the error surfaces as XpsException.
                FixedDocumentSequence dseq = doc.GetFixedDocumentSequence();
                Doc = doc;
                // An empty path marks the document as stream-opened.
                OriginalPath = string.Empty;

            }
            catch (Exception e)
            {
                throw new XpsException("Read xps binary.", e);
            }
        }

        public FixedPage GetPage(int page) {
            if (Doc == null) return null;
            // Returns null when there is no document or the page visual is not a FixedPage.
            return Doc.GetFixedDocumentSequence().DocumentPaginator.GetPage(page).Visual as FixedPage;
        }

        /// <summary>
        /// ページ数取得
        /// </summary>
        /// <returns>ページ数</returns>
        public override int GetPageCount() {
            // エラー処理
            if (Doc == null) { return 0; }
            // A sequence holding no fixed documents yields 0 without querying the paginator.
            if (Doc.FixedDocumentSequenceReader.FixedDocuments.Count == 0) { return 0; }
            return Doc.GetFixedDocumentSequence().DocumentPaginator.PageCount;
        }

        /// <summary>
        /// 全ページを取得する
        /// </summary>
        /// <returns></returns>
        public List<FixedPage> GetPages() {
            if (Doc == null) return null;

            List<FixedPage> ret = new List<FixedPage>();

            var dp = Doc.GetFixedDocumentSequence().DocumentPaginator;

            // Visuals that are not FixedPage are skipped, so the list can be shorter than
            // PageCount.
            for (int i = 0; i < dp.PageCount; ++i) {
                var p = dp.GetPage(i).Visual as FixedPage;
                if( p != null) ret.Add(p);
            }

            return ret;
        }

        /// <summary>
        /// ページのサイズを取得する
        /// </summary>
        /// <param name="page">取得するページ</param>
        /// <returns>ページの縦横サイズ</returns>
        public override Size GetPageSize(int page)
        {
            BitmapImage image;
            // Reads only the cache. A page gets a size only after GetPageImage(int) has rendered
            // it; otherwise the result is 0x0.
            Caches.TryGetValue(page, out image);

            if (image != null) return new Size(image.Width, image.Height);
            else return new Size(0,0); 
        }

        /// <summary>
        /// xps内の最大ページの大きさを取得する（rawで直接）
        /// </summary>
        /// <param name="raw"></param>
        /// <returns></returns>
        public Size GetPageSize(byte[] raw) {
            Size ret = new Size(0,0);

            using ( var ms = new MemoryStream(raw)) {
                var uri = new Uri("path://" + Guid.NewGuid().ToString() + ".xps");
                Package p = Package.Open(ms, FileMode.Open, FileAccess.Read);

                PackageStore.AddPackage(uri, p);

                using (XpsDocument doc = new XpsDocument(p, CompressionOption.NotCompressed, uri.AbsoluteUri)) {
                    var d = doc.GetFixedDocumentSequence();


                    for (int i=0; i< d.DocumentPaginator.PageCount; ++i) {
                        var c = d.DocumentPaginator.GetPage(i);
                        // Keeps the page with the larger area. For example, 800x600 (480000) wins
                        // over 700x650 (455000).
                        if(ret.Width*ret.Height < c.Size.Width * c.Size.Height) {
                            ret = new Size(c.Size.Width, c.Size.Height);
                        }
                    }
                }
                // The package is unregistered and then closed, after the using block has disposed
                // the XpsDocument that reads from it.
                PackageStore.RemovePackage(uri);
                p.Close();
            }

            return ret;
        }

        /// <summary>
        /// 指定ページをWPFの画像に保存する。ここが遅い。
        /// </summary>
        public static void GetImage(FixedPage fixedPage, BitmapEncoder enc, Stream outStream, int dpi = LogicalDpi) {

            // Invalid arguments return silently without writing to outStream.
            if ( fixedPage == null || enc == null || outStream == null) { return; }
            if ( dpi < MinDpi || dpi > MaxDpi )  { return; }



            // 対象ページのサイズを取得する
            Size size = new Size(fixedPage.Width, fixedPage.Height);
            // Measure, Arrange and UpdateLayout at the page's own Width and Height give the page
            // and its children final positions before rendering.
            fixedPage.Measure(size);
            fixedPage.Arrange(new Rect(new Point(), size));
            fixedPage.UpdateLayout();

            // 描画ビジュアルにFixedPageを登録する
            var containerVisual = new ContainerVisual();
            // The page is parented here only for the render and detached afterwards, so the same
            // FixedPage can be rendered again.
            containerVisual.Children.Add(fixedPage);

            // XPS->WPFでのDpi、実寸は定義として96dpi
            double dpiRate = dpi / (double)XpsDoc.Dpi; 

            // BitmapDataに格納する
            var target = new RenderTargetBitmap((int)Math.Round(size.Width * dpiRate), (int)Math.Round(size.Height * dpiRate),
                                                dpi, dpi, PixelFormats.Pbgra32);

            var vis = new DrawingVisual();
            vis.Children.Add(containerVisual);

            // The DrawingVisual wraps the container and is the visual drawn into the bitmap.
            target.Render(vis);
            containerVisual.Children.Remove(fixedPage);

            // Each call adds one frame and saves, which is why the overloads create a new encoder
            // per image.
            enc.Frames.Add(BitmapFrame.Create(target));

            // 出力ストリームに書き出し
            enc.Save(outStream);
        }

        /// <summary>
        /// 指定ページをWPFの画像に保存するOverload
        /// </summary>
        /// <returns>BitmapEncoded</returns>
        public static Stream GetImage(FixedPage fixedPage, int dpi = LogicalDpi) {
            // Encodes as BMP unless the caller passes an encoder through the other overload.
            var enc = new BmpBitmapEncoder();
            return GetImage(fixedPage, enc, dpi);
        }

        /// <summary>
        /// 指定ページをWPFの画像に保存するOverload
        /// </summary>
        /// <returns>BitmapEncoded</returns>
        public static Stream GetImage(FixedPage fixedPage, BitmapEncoder enc, int dpi = LogicalDpi) {

            // After Save the stream's position is at its end, so readers must seek to 0 first, as
            // GetPageImage(int) does.
            MemoryStream outStream = new MemoryStream();
            GetImage(fixedPage, enc, outStream, dpi);
            return outStream;
        }

        /// <summary>
        /// Xps文書の指定ページをBitmapImageとして取得
        /// </summary>
        /// <param name="page">page</param>
        /// <returns></returns>
        public override BitmapImage GetPageImage(int page) {
            // Indexes at or past the page count return null. With no document the count is 0, so
            // every call returns null.
            if (page >= GetPageCount()) return null;
            BitmapImage cacheImage = null;
            // On a cache hit the stored image is returned without rendering again.
            if (!Caches.TryGetValue(page, out cacheImage)) {
                BitmapImage bi = new BitmapImage();
                // Renders at ImageDpi, which is inherited from OpenedDocument.
                using (Stream stream = GetPageImage(page, ImageDpi))
                {
                    bi.BeginInit();
                    // OnLoad decodes the whole stream during EndInit, so the stream can be
                    // disposed when the using block ends.
                    bi.CacheOption = BitmapCacheOption.OnLoad;
                    bi.StreamSource = stream;
                    // The rewind is required because the encoder left the position at the end of
                    // the data.
                    bi.StreamSource.Seek(0, SeekOrigin.Begin);
                    bi.EndInit();
                    // Freezing makes the cached image immutable, so it can be shared across
                    // threads.
                    bi.Freeze();
                }

                Caches.Add(page, bi);

                return bi;
            }

            return cacheImage;
        }

        /// <summary>
        /// Xps文書の指定ページをbmpで取得する
        /// </summary>
        /// <param name="page">page</param>
        /// <param name="dpi">取得するdpi</param>
        /// <returns></returns>
        public Stream GetPageImage(int page, int dpi= LogicalDpi) {
            // Repeats the bounds check so that this public overload also returns null for an
            // out-of-range page.
            if (page >= GetPageCount()) return null;

            BmpBitmapEncoder enc = new BmpBitmapEncoder();
            return GetPageImage(page, enc, dpi);
        }

        /// <summary>
        /// Xps文書の指定ページをBitmapEncoderとして取得
        /// </summary>
        /// <param name="page">page</param>
        /// <param name="enc">エンコードモード</param>
        /// <param name="dpi">取得するdpi</param>
        /// <returns></returns>
        public Stream GetPageImage(int page,BitmapEncoder enc, int dpi = LogicalDpi) {
            if (page >= GetPageCount()) return null;

            MemoryStream outStream = new MemoryStream();
            GetPageImage(page, enc, outStream, dpi);
            return outStream;
        }

        private void GetPageImage(int page, BitmapEncoder enc, Stream outStream, int dpi = LogicalDpi) {
            // If GetPage returns null, GetImage writes nothing and the caller receives an empty
            // stream.
            GetImage(GetPage(page), enc, outStream, dpi);
        }

    }

    [Serializable]
    public class XpsException : Exception {

        public XpsException() : base() { }
        public XpsException(string message) : base(message) { }
        protected XpsException(System.Runtime.Serialization.SerializationInfo info,
                                    System.Runtime.Serialization.StreamingContext context)
                                        : base(info,context) { }
        public XpsException(string message, Exception innerException) : base(message, innerException) { }
    }
}
