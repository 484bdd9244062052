// Stands in for: Gma.QrCodeNet (QR-code encoder and GDI+ renderer), which no registry serves.
// A facade with the members the code calls; the encoding is handed on to the QRCoder package,
// the drawing is done with System.Drawing.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using QRCoder;

namespace Gma.QrCodeNet.Encoding
{
    /// <summary>纠错级别</summary>
    public enum ErrorCorrectionLevel { L, M, Q, H }

    /// <summary>二维码模块矩阵（不含静区），true 为深色模块</summary>
    public class BitMatrix
    {
        private readonly bool[,] _modules;

        public BitMatrix(int width)
        {
            _modules = new bool[width, width];
        }

        public int Width { get { return _modules.GetLength(0); } }

        public bool this[int i, int j]
        {
            get { return _modules[i, j]; }
            set { _modules[i, j] = value; }
        }
    }

    /// <summary>编码结果</summary>
    public class QrCode
    {
        public QrCode() : this(new BitMatrix(21)) { }

        public QrCode(BitMatrix matrix)
        {
            Matrix = matrix;
        }

        public BitMatrix Matrix { get; private set; }
    }

    /// <summary>二维码编码器</summary>
    public class QrEncoder
    {
        private readonly ErrorCorrectionLevel _level;

        public QrEncoder(ErrorCorrectionLevel level)
        {
            _level = level;
        }

        /// <summary>把文本编码为二维码；文本为空或过长时返回 false，qrCode 为空白码</summary>
        public bool TryEncode(string content, out QrCode qrCode)
        {
            qrCode = new QrCode();
            if (string.IsNullOrEmpty(content)) return false;
            QRCodeData data;
            try
            {
                data = new QRCodeGenerator().CreateQrCode(content, (QRCodeGenerator.ECCLevel)(int)_level);
            }
            catch (QRCoder.Exceptions.DataTooLongException)
            {
                return false;
            }
            // QRCoder 的矩阵四周带 4 个模块的静区，这里去掉，静区由渲染器另加。
            const int zone = 4;
            var matrix = new BitMatrix(data.ModuleMatrix.Count - 2 * zone);
            for (int i = 0; i < matrix.Width; i++)
                for (int j = 0; j < matrix.Width; j++)
                    matrix[i, j] = data.ModuleMatrix[j + zone][i + zone];
            qrCode = new QrCode(matrix);
            return true;
        }
    }
}

namespace Gma.QrCodeNet.Encoding.Windows.Render
{
    /// <summary>静区宽度（模块数）</summary>
    public enum QuietZoneModules { Zero = 0, Two = 2, Four = 4 }

    /// <summary>每个模块固定像素大小</summary>
    public class FixedModuleSize
    {
        public FixedModuleSize(int moduleSize, QuietZoneModules quietZoneModules)
        {
            ModuleSize = moduleSize;
            QuietZoneModules = quietZoneModules;
        }

        public int ModuleSize { get; private set; }

        public QuietZoneModules QuietZoneModules { get; private set; }
    }

    /// <summary>用 GDI+ 把模块矩阵画成图片</summary>
    public class GraphicsRenderer
    {
        private readonly FixedModuleSize _size;
        private readonly Brush _darkBrush;
        private readonly Brush _lightBrush;

        public GraphicsRenderer(FixedModuleSize size, Brush darkBrush, Brush lightBrush)
        {
            _size = size;
            _darkBrush = darkBrush;
            _lightBrush = lightBrush;
        }

        public void WriteToStream(BitMatrix matrix, ImageFormat imageFormat, Stream stream)
        {
            int module = _size.ModuleSize;
            int zone = (int)_size.QuietZoneModules;
            int pixels = (matrix.Width + 2 * zone) * module;
            using (var bitmap = new Bitmap(pixels, pixels))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.FillRectangle(_lightBrush, 0, 0, pixels, pixels);
                    for (int i = 0; i < matrix.Width; i++)
                        for (int j = 0; j < matrix.Width; j++)
                            if (matrix[i, j])
                                g.FillRectangle(_darkBrush, (i + zone) * module, (j + zone) * module, module, module);
                }
                bitmap.Save(stream, imageFormat);
            }
        }
    }
}
