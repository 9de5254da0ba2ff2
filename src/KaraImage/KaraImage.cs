/*
 * Reads a GIF path and an action from the command line, then prints either the image's width,
 * height and frame count, or one frame drawn as a string of light and dark characters. Main hands
 * the arguments to DoArgs, which picks the action case-insensitively, checks the argument count
 * with CheckArgs, and calls getInfoOfGif or getGifFrame. getGifFrame turns the chosen frame into
 * BMP bytes with imageToByteArray and reads pixels straight from those bytes. Errors end the
 * process through Environment.Exit with a code from ENUM_ReturnCode rather than returning, so
 * console output and the exit code are the program's results.
 */
using System;
using System.Drawing;
using KaraImage.Properties;
using System.IO;
using System.Drawing.Imaging;

namespace KaraImage
{
    public class KaraImage
    {

        //////////////////////////////////////////
        //// Support variables and constructors
        //////////////////////////////////////////
        private enum ENUM_ReturnCode
        {
            /// <summary>
            /// Values used as process exit codes; the shown code exits with 0, 1, 2, 5 and 16.
            /// </summary>
            OK = 0,
            ERR_WrongNumberOfArguments = 1,
            ERR_WrongCoordinateString = 2,
            ERR_UnknownPosition = 3,
            ERR_UnknownWindow = 4,
            ERR_UnknownFile = 5,
            ERR_InvalidAction = 16,
        }

        /// <summary>
        /// Result of DoArgs: value holds the frame count for getInfoOfGif or the clamped frame
        /// number for getGifFrame, and ms holds the frame's BMP bytes; Main ignores it.
        /// </summary>
        private struct MAINRETURN
        {
            public int  value { get; set; }
            public Byte[] ms  { get; set; }
        }

        //////////////////////////////////////////
        //// Private methods
        ////
        //////////////////////////////////////////

        //////////////
        // imageToByteArray - convert image to array of bytes
        private static byte[] imageToByteArray(System.Drawing.Image imageIn)
        {
            // Saving as BMP gives an uncompressed layout whose pixel data starts after the 54-byte
            // header, which getGifFrame relies on when indexing the returned array.
            var ms = new MemoryStream();
            imageIn.Save(ms, ImageFormat.Bmp);
            return ms.ToArray();
        }

        //////////////
        // getInfoOfGif - get info about gif - width, height, framecount
        private static int getInfoOfGif(String file, bool write)
        {
            try
            {
                Image img = Image.FromFile(@file);
                if (write)
                    Console.WriteLine(Convert.ToString(img.Width) + ";" + Convert.ToString(img.Height) + ";" + Convert.ToString(img.GetFrameCount(FrameDimension.Time)));
                // Frames are counted along the time dimension, meaning the animation frames; the
                // printed line is width;height;count, e.g. 100;50;12.
                return img.GetFrameCount(FrameDimension.Time);
            }
            catch(Exception)
            {
                // With write set, a file that cannot be loaded ends the process with code 5;
                // without it the caller gets -1.
                if (write) { 
                    Console.WriteLine("Unknown file");
                Environment.Exit((int)ENUM_ReturnCode.ERR_UnknownFile);
                }
                return -1;
            }

        }

        //////////////
        // getGifFrame - get frame of the gif, by number
        // INPUT : 
        //   file - file path
        //   FrameNumber - number of the frame
        //   write - print result if true
        // OUTPUT :
        //   Return - byte array of the frame as bmp (printed as e - dark pixels, m - light pixels)
        private static Byte[] getGifFrame(String file, ref int FrameNumber, bool write)
        {
            try
            {
                Byte[] res;
                Image gifImage = Image.FromFile(@file);

                int frameCount = gifImage.GetFrameCount(FrameDimension.Time);
                // The clamp writes back through ref, so a request for frame 20 of a 12-frame GIF
                // returns frame 11 and DoArgs reports 11. A negative number is not clamped and
                // ends in the catch block.
                if (FrameNumber >= frameCount)
                    FrameNumber = frameCount - 1;
                Image[] framesArray = new Image[frameCount];

                // Select the active frame
                gifImage.SelectActiveFrame(FrameDimension.Time, FrameNumber);
                // Draw the active frame of the gif into the array
                framesArray[FrameNumber] = new Bitmap(gifImage);
                // Save image to bmp
                res = imageToByteArray(framesArray[FrameNumber]);
                if (write)
                {
                    int r;
                    int g;
                    int b;
                    int c;
                    // Offset of the last pixel row, assuming 4 bytes per pixel and no row padding;
                    // BMP stores rows bottom-up, so walking i down to 0 prints the top row first.
                    // For a 2x3 image p is 24 - 8 = 16, giving rows at 16, 8 and 0.
                    int p = 4 * gifImage.Width * gifImage.Height - 4 * gifImage.Width;
                    for (int i = p; i >= 0; i -= 4 * gifImage.Width)
                    {
                        // Rows are written without separators, so the output is one string of
                        // width times height characters.
                        for (int j = 0; j < 4 * gifImage.Width; j += 4)
                        {
                            // Each 4-byte pixel after the 54-byte header is stored blue, green,
                            // red, alpha, so red sits at +2 and blue at +0.
                            r = res[56 + i + j];
                            g = res[55 + i + j];
                            b = res[54 + i + j];
                            // Weighted luminance; a grey with r=g=b=200 gives about 199 and prints
                            // m, while pure red 255,0,0 gives 76 and prints e.
                            c = (int)(0.2989 * r + 0.587 * g + 0.114 * b);

                            if (c > 128)
                            {
                                Console.Write("m");
                            }
                            else
                            {
                                Console.Write("e");
                            }

                        }

                    }
                }
                return res;
            }
            catch (Exception)
            {
                // As in getInfoOfGif, a failure exits with code 5 when printing, and otherwise
                // returns null.
                if (write)
                {
                    Console.WriteLine("Unknown file");
                    Environment.Exit((int)ENUM_ReturnCode.ERR_UnknownFile);
}
                return null;
            }
        }

        //////////
        // CheckArgs - Check size of the args
        private static void CheckArgs(String[] args, Int32 ArgsSize)
        {
            // If the number of arguments differs from ArgsSize
            if (args.Length != ArgsSize)
            {
                // Exit with error code
                Console.WriteLine("Wrong number of arguments");
                // The count includes the action name, so getInfoOfGif needs 2 and getGifFrame
                // needs 3.
                Environment.Exit((Int32)ENUM_ReturnCode.ERR_WrongNumberOfArguments);
            }
        }

        //////////
        // PrintHelp - Print help text to the console
        private static void PrintHelp()
        {
            // Element 0 is the program's own path as invoked, shown as the command name in the
            // usage text.
            String name = Environment.GetCommandLineArgs()[0];

            name = name.Substring(0, name.Length);

            Console.WriteLine(name + " controls image function through command line ");

            Console.WriteLine("Usage:");
            Console.WriteLine("");
            Console.WriteLine(name + " action [arguments]");
            Console.WriteLine("Actions:");
            Console.WriteLine("-help or -h or nothing                   - Help");
            Console.WriteLine("");
            Console.WriteLine("getInfoOfGif gifPath                     - Return:  w;h;frameCount");
            Console.WriteLine("getGifFrame  gifPath frameNumber         - Return:  frame");
            Console.WriteLine("");
            Console.WriteLine("Consider using only "+ name + " (without extensions) to prevent print of the errormessages after the first start");
            Console.WriteLine("in case you are using batch-wrapped script.");
        }

        //////////
        // DoArgs - main function
        private static MAINRETURN DoArgs(String[] args, bool write)
        {
            MAINRETURN retorno=new MAINRETURN();
            //Print help if no arguments or first argument is empty or -help or -h
            if (args.Length == 0 || args[0].ToLower() == "" || args[0].ToLower() == "-help" || args[0].ToLower() == "-h")
            {
                // An empty first argument also counts as a help request; the process then exits
                // with code 0, so nothing after this runs.
                PrintHelp();
                Environment.Exit((Int32)ENUM_ReturnCode.OK);
            }
            else
            {
                // getInfoOfGif action
                if (args[0].ToLower() == "getinfoofgif")
                {
                    // Check number of arguments
                    CheckArgs(args, 2);

                    retorno.value = getInfoOfGif(args[1], write);


                }
                // getGifFrame action
                else if (args[0].ToLower() == "getgifframe")
                {
                    // Check number of arguments
                    CheckArgs(args, 3);
                    Int32 frameNumber = 0;
                    // A non-numeric frame number exits with code 2 before the file is opened.
                    if (!int.TryParse(args[2], out frameNumber)) { Environment.Exit((Int32)ENUM_ReturnCode.ERR_WrongCoordinateString); }
                    retorno.ms = getGifFrame(args[1], ref frameNumber, write);
                    retorno.value = frameNumber;
                }
                else
                {
                    Console.WriteLine("Invalid action : " + args[0]);
                    // Action names are compared after ToLower, so GetGifFrame and getgifframe both
                    // match; anything else exits with code 16.
                    Environment.Exit((Int32)ENUM_ReturnCode.ERR_InvalidAction);
                }
            }
            return retorno;
        }

        //////////////////////////////////////////
        //// Public methods
        ////
        //////////////////////////////////////////

        //////////
        // Main - Program start
        public static void Main(String[] args)
        {
            // write is true, so every result and error message goes to the console.
            DoArgs(args, true);
        }
    }
}
