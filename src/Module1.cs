/*
 * Moves a fixed set of 130 face values between a FaceGenRacialData block and three binary file
 * layouts, picked by the signature in a file's first bytes. LoadRacialFile and SaveRacialFile
 * sniff the type with GetRacialFileType and dispatch to a per-format reader or writer. The two
 * save-game layouts first call FindClasData or FindMiniSaveData to position the stream, while the
 * FRFG stream keeps its values at fixed offset 40. Values pass through round-robin counters, so
 * readers call ResetCounters before storing and GetAllData gathers them in one order for the
 * writers. DisplayReadErrors on the target decides whether a failure also shows a message box.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace FaceGenExchange
{
    unsafe partial class Module1
    {
        /// <summary>
        /// Lengths of SymData, SymVariableData and AsymData. They serve as the modulus for the
        /// round-robin counters and as the bound of every loop, and they sum to the 130 values that
        /// each format carries.
        /// </summary>
        private const int SymDataMaxIndex = 50;
        private const int SymVariableDataMaxIndex = 30;
        private const int AsymDataMaxIndex = 50;

        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread. Main blocks in
        /// Application.Run until Form1 closes and then returns 0.
        /// </summary>
        [STAThread]
        internal static int Main(string[] args)
        {
            // SetCompatibleTextRenderingDefault must run before any window is created, so both
            // calls come before Form1 is constructed.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
            return 0;
        }
        //Retrieves a single floating point number in a round-robin wrapping array
        internal static float GetNextData(FaceGenRacialData* Target)
        {
            float Data;

            // The counter keeps growing and only the modulus wraps it. After 52 reads it stands at
            // 52, which maps to index 52 % 50 = 2, so SymData[2] is returned again. The other two
            // getters and the three setters follow the same pattern with their own bounds.
            Data = Target->SymData[(Target->SymCounter) % SymDataMaxIndex];
            (Target->SymCounter)++;

            return Data;
        }
        internal static float GetNextSymVariable(FaceGenRacialData* Target)
        {
            float Data;

            Data = Target->SymVariableData[(Target->SymVariableCounter) % SymVariableDataMaxIndex];
            (Target->SymVariableCounter)++;

            return Data;
        }
        internal static float GetNextAsymData(FaceGenRacialData* Target)
        {
            float Data;

            Data = Target->AsymData[(Target->AsymCounter) % AsymDataMaxIndex];
            (Target->AsymCounter)++;

            return Data;
        }
        //Round-robin setting of data
        internal static void SetNextData(FaceGenRacialData* Target, float Data)
        {
            // Writes advance the same counter as reads. A read right after a write therefore
            // continues from the next slot rather than returning the value just written, so rewind
            // the counters between a fill and a read-back.
            Target->SymData[(Target->SymCounter) % SymDataMaxIndex] = Data;
            (Target->SymCounter)++;
        }
        internal static void SetNextSymVariable(FaceGenRacialData* Target, float Data)
        {
            Target->SymVariableData[(Target->SymVariableCounter) % SymVariableDataMaxIndex] = Data;
            (Target->SymVariableCounter)++;
        }
        internal static void SetNextAsymData(FaceGenRacialData* Target, float Data)
        {
            Target->AsymData[(Target->AsymCounter) % AsymDataMaxIndex] = Data;
            (Target->AsymCounter)++;
        }
        internal static void ResetData(FaceGenRacialData* Target)
        {
            //Reset the round robin counters
            Target->SymCounter = 0;
            Target->SymVariableCounter = 0;
            Target->AsymCounter = 0;

            // ResetData rewinds the counters and zeroes all 130 values. ResetCounters below only
            // rewinds and leaves the stored data intact.
            for (int x = 0; x < SymDataMaxIndex; x++)
            {
                Target->SymData[x] = 0.0F;
            }

            for (int x = 0; x < SymVariableDataMaxIndex; x++)
            {
                Target->SymVariableData[x] = 0.0F;
            }

            for (int x = 0; x < AsymDataMaxIndex; x++)
            {
                Target->AsymData[x] = 0.0F;
            }
        }
        internal static void ResetCounters(FaceGenRacialData* Target)
        {
            Target->AsymCounter = 0;
            Target->SymCounter = 0;
            Target->SymVariableCounter = 0;
        }
        internal static void SetRoundRobinSym(FaceGenRacialData* Target, int Index)
        {
            // Out-of-range starts are clamped, not wrapped: -3 becomes 0 and 60 becomes 49. The
            // next get or set on SymData therefore always starts inside 0..49.
            if (Index < 0)
            {
                Index = 0;
            }
            else if (Index > SymDataMaxIndex - 1)
            {
                Index = SymDataMaxIndex - 1;
            }

            Target->SymCounter = Index;
        }
        internal static void SetRoundRobinSymVariable(FaceGenRacialData* Target, int Index)
        {
            // This uses the same clamp with the SymVariableData bound, so the largest accepted
            // start is 29.
            if (Index < 0)
            {
                Index = 0;
            }
            else if (Index > SymVariableDataMaxIndex - 1)
            {
                Index = SymVariableDataMaxIndex - 1;
            }

            Target->SymVariableCounter = Index;
        }
        internal static void SetRoundRobinAsym(FaceGenRacialData* Target, int Index)
        {
            if (Index < 0)
            {
                Index = 0;
            }
            else if (Index > AsymDataMaxIndex - 1)
            {
                Index = AsymDataMaxIndex - 1;
            }

            Target->AsymCounter = Index;
        }
        internal static void SetDisplayReadErrors(FaceGenRacial* Target, Boolean Setting)
        {
            // The flag only mutes message boxes. Every method still returns false on the same
            // failures.
            Target->DisplayReadErrors = Setting;
        }
        internal static Boolean CheckEOF(FaceGenRacial* Target, BinaryReader FileHandle)
        {
            // Consumes one byte and succeeds only if it is the '|' separator. Callers rely on this
            // consumption to step over separators. On failure, the reported position is already
            // past the byte that was read.
            if (FileHandle.ReadByte() != '|')
            {
                if (Target->DisplayReadErrors)
                {
                    MessageBox.Show("Delimiter character not found at position " + FileHandle.BaseStream.Position, "File parse error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return false;
            }
            else
                return true;
        }
        internal static Boolean CheckEOF(FaceGenRacial* Target, FileStream FileHandle)
        {
            // Performs the same separator check on a bare FileStream, for callers that have no
            // BinaryReader.
            if (FileHandle.ReadByte() != '|')
            {
                if (Target->DisplayReadErrors)
                {
                    MessageBox.Show("Delimiter character not found at position " + FileHandle.Position, "File parse error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return false;
            }
            else
                return true;
        }
        //Positions FileHandle on the first face data float of a Fallout save
        internal static Boolean FindClasData(FaceGenRacial* Target, BinaryReader FileHandle)
        {
            uint Cnt1;
            uint Cnt2;
            int StructSize;
            int NumAsym;
            int StructNameLength;
            int ClassNameLength;
            string ParseName = null;

            string ClassName = null;

            // The header is read in a fixed order: a separator at offset 19, then an Int32
            // StructSize and an Int32 NumAsym, each followed by a separator, then a jump to offset
            // 34. Every failed check closes the reader before returning false, so callers must not
            // touch the stream after a false result.
            FileHandle.BaseStream.Seek(19, SeekOrigin.Begin);

            if (!CheckEOF(Target, FileHandle))
            {
                FileHandle.Close();
                return false;
            }

            StructSize = FileHandle.ReadInt32();

            if (!CheckEOF(Target, FileHandle))
            {
                FileHandle.Close();
                return false;
            }

            NumAsym = FileHandle.ReadInt32();

            if (!CheckEOF(Target, FileHandle))
            {
                FileHandle.Close();
                return false;
            }

            FileHandle.BaseStream.Seek(34, SeekOrigin.Begin); //Seek past header & internal structure name

            if (!CheckEOF(Target, FileHandle))
            {
                FileHandle.Close();
                return false;
            }

            // This one length sizes both the ClassName read just below and the search window that
            // is built after the dependencies.
            short ClasLength = FileHandle.ReadInt16();

            if (!CheckEOF(Target, FileHandle))
            {
                FileHandle.Close();
                return false;
            }

            ClassNameLength = ClasLength;
            if (0 < ClassNameLength)
            {
                Cnt1 = (uint)ClassNameLength;
                do
                {
                    ClassName = ClassName + (char)FileHandle.ReadByte();
                }
                while ((Cnt1 = Cnt1 - 1) > 0);
            }

            if (!CheckEOF(Target, FileHandle))
            {
                FileHandle.Close();
                return false;
            }

            // A skipped string is an Int16 length followed by its bytes. The extra 1 also passes
            // one more byte, and the CheckEOF after it then consumes a separator.
            FileHandle.BaseStream.Seek(FileHandle.ReadInt16() + 1, SeekOrigin.Current); // seek past source string

            if (!CheckEOF(Target, FileHandle))
            {
                FileHandle.Close();
                return false;
            }

            // The Int32 is read only to advance four bytes, and its value is discarded.
            FileHandle.ReadInt32(); //Date get

            if (!CheckEOF(Target, FileHandle))
            {
                FileHandle.Close();
                return false;
            }

            FileHandle.BaseStream.Seek(FileHandle.ReadInt16() + 1, SeekOrigin.Current); // seek past Creator string
            if (!CheckEOF(Target, FileHandle))
            {
                FileHandle.Close();
                return false;
            }

            FileHandle.BaseStream.Seek(FileHandle.ReadInt16() + 2, SeekOrigin.Current); //skip past the count to data floats
            // NumAsym and StructSize decide how far to jump. With NumAsym 2 and StructSize 4, the
            // jump is 2 * 4 * 3 + 5 = 29 bytes.
            FileHandle.BaseStream.Seek(NumAsym * StructSize * 3 + 5, SeekOrigin.Current); //skip past data floats and string terminator

            // The dependency count is a single byte, so at most 255 entries are stepped over. Each
            // entry is an Int16 length, a separator, that many bytes, and another separator.
            Cnt2 = FileHandle.ReadByte(); // Number of dependencies
            if (!CheckEOF(Target, FileHandle))
            {
                FileHandle.Close();
                return false;
            }

            for (Cnt1 = 0; Cnt1 < Cnt2; Cnt1++)  //loop across dependencies, still seeking past
            {

                StructNameLength = FileHandle.ReadInt16(); //First value is the length of the dependency string
                if (!CheckEOF(Target, FileHandle))
                {
                    FileHandle.Close();
                    return false;
                }

                FileHandle.BaseStream.Seek(StructNameLength, SeekOrigin.Current); //seek past that many chars
                if (!CheckEOF(Target, FileHandle))
                {
                    FileHandle.Close();
                    return false;
                }
            }

            // From here the target is found by content rather than offset. A window of ClasLength
            // bytes slides one byte at a time until it equals ClassName. For ClassName "Bob", the
            // window "xBo" drops its first char and takes the next byte to become "Bob".
            ClassNameLength = ClasLength;
            if (0 < ClassNameLength)
            {
                Cnt1 = (uint)ClassNameLength;
                do
                {
                    ParseName = ParseName + (char)FileHandle.ReadByte();
                }
                while ((Cnt1 = Cnt1 - 1) > 0);
            }

            // A match is tested before each read. If the stream runs out first, the missing name
            // is reported and false is returned.
            while (FileHandle.BaseStream.Length > FileHandle.BaseStream.Position)
            {
                if (string.Equals(ParseName, ClassName))
                {
                    goto NameFound;
                }

                ParseName = ParseName.Substring(1) + (char)FileHandle.ReadByte();
            }

            if (Target->DisplayReadErrors)
            {
                MessageBox.Show("Couldn't file pc name (" + ClassName + ") data in save file.", "File parse error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            FileHandle.Close();
            return false;

        NameFound:
            FileHandle.BaseStream.Seek(2, SeekOrigin.Current); //seek past length to be safe
            if (FileHandle.ReadByte() != '|') //if we don't find the string separator char, we've found another instance of the name string
            {
                FileHandle.BaseStream.Seek(7, SeekOrigin.Current); //7 byte version code, that we don't care about, but we still need to seek forward
                if (!CheckEOF(Target, FileHandle))
                {
                    FileHandle.Close();
                    return false;
                }
            }
            return true;
        }
        internal static Boolean ReadClasFile(FaceGenRacial* Target, string Filename)
        {
            uint Cnt1;
            float Data;

            // Missing files are reported here. The using declaration disposes the reader on every
            // return, including early returns after FindClasData has already closed it.
            if (!File.Exists(Filename))
            {
                if (Target->DisplayReadErrors)
                {
                    MessageBox.Show("File not found", "File read error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return false;
            }
            using BinaryReader FileHandle = new BinaryReader(File.Open(Filename, FileMode.Open));

            if (!FindClasData(Target, FileHandle))
            {
                return false;
            }
            // must have found it, now let's add up the floats...

            Target->ResetCounters();

            // Each value is a four-byte Single followed by a '|' separator, so the 130 values span
            // 130 * 5 = 650 bytes. They are stored in SymData, SymVariableData, AsymData order,
            // the same order GetAllData produces.
            for (Cnt1 = 0; Cnt1 < SymDataMaxIndex; Cnt1++)
            {
                Data = FileHandle.ReadSingle();
                  
                Target->SetNextData(Data);
                if (!CheckEOF(Target, FileHandle))
                {
                    FileHandle.Close();
                    return false;
                }
            }
            for (Cnt1 = 0; Cnt1 < SymVariableDataMaxIndex; Cnt1++)
            {
                Data = FileHandle.ReadSingle();

                Target->SetNextSymVariable(Data);
                if (!CheckEOF(Target, FileHandle))
                {
                    FileHandle.Close();
                    return false;
                }
            }
            for (Cnt1 = 0; Cnt1 < AsymDataMaxIndex; Cnt1++)
            {
                Data = FileHandle.ReadSingle();

                Target->SetNextAsymData(Data);
                if (!CheckEOF(Target, FileHandle))
                {
                    FileHandle.Close();
                    return false;
                }
            }

            FileHandle.Close();
            return true;
        }
        internal static Boolean LoadRacialSaveFile(FaceGenRacial* Target, string Filename)
        {
            if (!File.Exists(Filename))
            {
                if (Target->DisplayReadErrors)
                {
                    MessageBox.Show("File not found", "File read error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return false;
            }
            using BinaryReader FileHandle = new BinaryReader(File.Open(Filename, FileMode.Open));

            // Offset 40 is the 8-byte signature plus eight UInt32 fields that SaveRacialSaveFile
            // writes: 8 + 8 * 4 = 40.
            FileHandle.BaseStream.Seek(40, SeekOrigin.Begin); //Seek past header and data start

            Target->ResetCounters();

            uint Cnt1;
            for (Cnt1 = SymDataMaxIndex; Cnt1 > 0; Cnt1--)
            {
                // Values are Int16 thousandths, so a raw 1500 becomes 1.5 and -250 becomes -0.25.
                // The range is therefore -32.768 to 32.767 at three decimals. No separator or
                // length check runs, so a short file stops with an exception from ReadInt16 rather
                // than a false result.
                float Data = (float)(FileHandle.ReadInt16() / 1000.0);

                Target->SetNextData(Data);
            }

            for (Cnt1 = SymVariableDataMaxIndex; Cnt1 > 0; Cnt1--)
            {
                float Data = (float)(FileHandle.ReadInt16() / 1000.0);

                Target->SetNextSymVariable(Data);
            }

            for (Cnt1 = AsymDataMaxIndex; Cnt1 > 0; Cnt1--)
            {
                float Data = (float)(FileHandle.ReadInt16() / 1000.0);

                Target->SetNextAsymData(Data);
            }

            FileHandle.Close();
            return true;
        }
        //Positions FileHandle on the first face data float of an Oblivion save
        internal static Boolean FindMiniSaveData(FaceGenRacial* Target, BinaryReader FileHandle)
        {
            // The name length is a single byte at offset 42, and the name follows it.
            FileHandle.BaseStream.Seek(42, SeekOrigin.Begin); //Seek past header and len of class name

            uint Cnt2;
            int ClassNameLength;

            byte NameLength = FileHandle.ReadByte();

            string ClassName = null;
            ClassNameLength = NameLength;
            if (0 < ClassNameLength)
            {
                Cnt2 = (uint)ClassNameLength;
                do
                {
                    ClassName = ClassName + (char)FileHandle.ReadByte();
                }
                while ((Cnt2 = Cnt2 - 1) > 0);
            }

            // The first window is filled from the bytes right after the name. The first comparison
            // is therefore against the next NameLength bytes, not against the name just read.
            string ParseName = null;
            ClassNameLength = NameLength;
            if (0 < ClassNameLength)
            {
                Cnt2 = (uint)ClassNameLength;
                do
                {
                    ParseName = ParseName + (char)FileHandle.ReadByte();
                }
                while ((Cnt2 = Cnt2 - 1) > 0);
            }

            while (FileHandle.BaseStream.Length > FileHandle.BaseStream.Position)
            {
                if (string.Equals(ParseName, ClassName))
                {
                    goto NameFound;
                }
                ParseName = ParseName.Substring(1) + (char)FileHandle.ReadByte();
            }

            // One more comparison after the loop catches a match that was completed by the final
            // byte of the stream.
            if (string.Equals(ParseName, ClassName))
            {
                goto NameFound;
            }

            if (Target->DisplayReadErrors)
            {
                MessageBox.Show("Couldn't file pc name (" + ClassName + ") data in save file.", "File parse error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            FileHandle.Close();
            return false;

        NameFound:
            FileHandle.BaseStream.Seek(-542 - NameLength, SeekOrigin.Current); //skip header
            return true;
        }
        internal static bool ReadMiniSaveFile(FaceGenRacial* Target, string Filename)
        {
            if (!File.Exists(Filename))
            {
                if (Target->DisplayReadErrors)
                {
                    MessageBox.Show("File not found", "File read error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return false;
            }
            using BinaryReader FileHandle = new BinaryReader(File.Open(Filename, FileMode.Open));

            uint Cnt1, Cnt2;

            if (!FindMiniSaveData(Target, FileHandle))
            {
                return false;
            }
            Target->ResetCounters();

            // The values are 130 bare Singles, 520 bytes with no separators. Each do-while runs
            // exactly its start count (50, 30, then 50) because every count is above zero.
            Cnt2 = SymDataMaxIndex;
            do
            {
                float Data;
                Data = FileHandle.ReadSingle();

                Target->SetNextData(Data);
            }
            while ((Cnt2 = Cnt2 - 1) > 0);

            Cnt1 = SymVariableDataMaxIndex;
            do
            {
                float Data;
                Data = FileHandle.ReadSingle();

                Target->SetNextSymVariable(Data);
            }
            while ((Cnt1 = Cnt1 - 1) > 0);

            Cnt2 = AsymDataMaxIndex;
            do
            {
                float Data;
                Data = FileHandle.ReadSingle();

                Target->SetNextAsymData(Data);
            }
            while ((Cnt2 = Cnt2 - 1) > 0);

            FileHandle.Close();
            return true;
        }
        internal static Boolean LoadRacialFile(FaceGenRacial* Target, string Filename)
        {
            // Dispatch is by signature, not extension. A missing file also lands in default,
            // because GetRacialFileType returns FACEGEN_UNKNOWN for it.
            switch (GetRacialFileType(Filename))
            {
                case FaceGenRacial.GetFileEnum.FACEGEN_CLASFILE:
                    return (ReadClasFile(Target, Filename));
                case FaceGenRacial.GetFileEnum.FACEGEN_SAVEFILE:
                    return (ReadMiniSaveFile(Target, Filename));
                case FaceGenRacial.GetFileEnum.FACEGEN_RACIALDATASTREAM:
                    return (LoadRacialSaveFile(Target, Filename));
                default:
                    if(Target->DisplayReadErrors)
                        MessageBox.Show("Unknown file type for input file.", "FaceGenExchange", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
            }
        }
        internal static FaceGenRacial.GetFileEnum GetRacialFileType(string Filename)
        {
            byte[] Header = new byte[12];
            FileStream FileHandle;
            string Signature;

            if (!File.Exists(Filename))
            {
                return FaceGenRacial.GetFileEnum.FACEGEN_UNKNOWN;
            }
            FileHandle = File.OpenRead(Filename);
            // Only the bytes that Read actually returned are decoded, so a file under 12 bytes
            // gives a shorter string that may match no signature. "FRFG" needs just 4 bytes, which
            // the "FRFG0001" header written by SaveRacialSaveFile supplies.
            Signature = System.Text.Encoding.ASCII.GetString(Header, 0, FileHandle.Read(Header, 0, Header.Length));
            FileHandle.Close();

            if (Signature.StartsWith("TES4SAVEGAME", StringComparison.Ordinal))
            {
                return FaceGenRacial.GetFileEnum.FACEGEN_SAVEFILE;
            }
            if (Signature.StartsWith("FO3SAVEGAME", StringComparison.Ordinal))
            {
                return FaceGenRacial.GetFileEnum.FACEGEN_CLASFILE;
            }
            if (Signature.StartsWith("FRFG", StringComparison.Ordinal))
            {
                return FaceGenRacial.GetFileEnum.FACEGEN_RACIALDATASTREAM;
            }
            return FaceGenRacial.GetFileEnum.FACEGEN_UNKNOWN;
        }
        internal static global::FaceGenRacial.GetFileEnum GetFileType(string Filename)
        {
            // Translates the internal result into the members of the global
            // FaceGenRacial.GetFileEnum, mapping anything unmatched to UNKNOWN.
            switch (GetRacialFileType(Filename))
            {
                case FaceGenRacial.GetFileEnum.FACEGEN_SAVEFILE:
                    return global::FaceGenRacial.GetFileEnum.OBLSAVE;
                case FaceGenRacial.GetFileEnum.FACEGEN_CLASFILE:
                    return global::FaceGenRacial.GetFileEnum.FOSAVE;
                case FaceGenRacial.GetFileEnum.FACEGEN_RACIALDATASTREAM:
                    return global::FaceGenRacial.GetFileEnum.FGA;
                default:
                    return global::FaceGenRacial.GetFileEnum.UNKNOWN;
            }
        }
        //All 130 values in the order the readers store them
        internal static float[] GetAllData(FaceGenRacial* Target)
        {
            float[] Values = new float[SymDataMaxIndex + SymVariableDataMaxIndex + AsymDataMaxIndex];
            // The reads go through the RacialData block embedded in the target, and ResetCounters
            // is called on the target before the first read.
            FaceGenRacialData* Data = &Target->RacialData;
            int x;

            Target->ResetCounters();
            for (x = 0; x < SymDataMaxIndex; x++)
            {
                Values[x] = GetNextData(Data);
            }
            // x carries over between the loops, so SymData fills 0–49, SymVariableData fills 50–79
            // and AsymData fills 80–129. Every writer depends on this order.
            for (; x < SymDataMaxIndex + SymVariableDataMaxIndex; x++)
            {
                Values[x] = GetNextSymVariable(Data);
            }
            for (; x < Values.Length; x++)
            {
                Values[x] = GetNextAsymData(Data);
            }
            return Values;
        }
        internal static Boolean WriteClasFile(FaceGenRacial* Target, string Filename)
        {
            using BinaryReader FileHandle = new BinaryReader(File.Open(Filename, FileMode.Open, FileAccess.ReadWrite));

            if (!FindClasData(Target, FileHandle))
            {
                return false;
            }
            // The writer shares the reader's stream and position. Each Write replaces 4 bytes of
            // an old value, and CheckEOF then reads past the separator that follows, leaving the
            // separators in place. No existence check runs here, so File.Open throws for a missing
            // file.
            BinaryWriter Output = new BinaryWriter(FileHandle.BaseStream);

            // Each float keeps the '|' separator after it.
            foreach (float Data in GetAllData(Target))
            {
                Output.Write(Data);
                if (!CheckEOF(Target, FileHandle))
                {
                    FileHandle.Close();
                    return false;
                }
            }

            FileHandle.Close();
            return true;
        }
        internal static Boolean WriteMiniSaveFile(FaceGenRacial* Target, string Filename)
        {
            using BinaryReader FileHandle = new BinaryReader(File.Open(Filename, FileMode.Open, FileAccess.ReadWrite));

            if (!FindMiniSaveData(Target, FileHandle))
            {
                return false;
            }
            BinaryWriter Output = new BinaryWriter(FileHandle.BaseStream);

            // Writes 130 contiguous Singles, 520 bytes, from where FindMiniSaveData left the
            // stream. This is the same layout ReadMiniSaveFile reads back.
            foreach (float Data in GetAllData(Target))
            {
                Output.Write(Data);
            }

            FileHandle.Close();
            return true;
        }
        internal static Boolean SaveRacialSaveFile(FaceGenRacial* Target, string Filename, Boolean NewFile)
        {
            // FileMode.Create makes or truncates the file for a new stream. FileMode.Open keeps an
            // existing header and overwrites only the values.
            BinaryWriter FileHandle = new BinaryWriter(File.Open(Filename, NewFile ? FileMode.Create : FileMode.Open));

            if (NewFile)
            {
                // Header: signature, basis versions, the three counts, no texture asym data,
                // reserved, no detail texture.
                FileHandle.Write(System.Text.Encoding.ASCII.GetBytes("FRFG0001"));
                foreach (uint Value in new uint[] { 2001060901, 81, SymDataMaxIndex, SymVariableDataMaxIndex, AsymDataMaxIndex, 0, 0, 0 })
                {
                    FileHandle.Write(Value);
                }
            }
            // For a new file the header already ends at 40, so this seek changes nothing. For an
            // existing file it passes over the header untouched.
            FileHandle.BaseStream.Seek(40, SeekOrigin.Begin); //Seek past header and data start

            foreach (float Data in GetAllData(Target))
            {
                // Each value is stored as rounded thousandths: 0.1234 becomes 123 and reads back
                // as 0.123. The 130 Int16 values take 260 bytes.
                FileHandle.Write((short)Math.Round(Data * 1000.0));
            }

            FileHandle.Close();
            return true;
        }
        internal static Boolean SaveRacialFile(FaceGenRacial* Target, string Filename)
        {
            // Mirrors LoadRacialFile; a name ending in ".fg" that holds no known type becomes a
            // new FG file.
            switch (GetRacialFileType(Filename))
            {
                case FaceGenRacial.GetFileEnum.FACEGEN_CLASFILE:
                    return (WriteClasFile(Target, Filename));
                case FaceGenRacial.GetFileEnum.FACEGEN_SAVEFILE:
                    return (WriteMiniSaveFile(Target, Filename));
                case FaceGenRacial.GetFileEnum.FACEGEN_RACIALDATASTREAM:
                    return (SaveRacialSaveFile(Target, Filename, false));
                default:
                    // A path that does not exist also reaches default, so a new ".fg" path is
                    // created here. Any other unknown path fails.
                    if (Filename.EndsWith(".fg"))
                        return (SaveRacialSaveFile(Target, Filename, true));
                    if (Target->DisplayReadErrors)
                        MessageBox.Show("Unknown file type for output file.", "FaceGenExchange", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
            }
        } 
    }

}
