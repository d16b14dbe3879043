using System;

namespace FaceGenExchange
{
    //The face data: the round-robin arrays and their counters
    unsafe struct FaceGenRacialData
    {
        internal fixed float SymData[50];
        internal fixed float SymVariableData[30];
        internal fixed float AsymData[50];
        internal int SymCounter;
        internal int SymVariableCounter;
        internal int AsymCounter;
    }
    unsafe struct FaceGenRacial
    {
        internal enum GetFileEnum
        {
            FACEGEN_CLASFILE,
            FACEGEN_SAVEFILE,
            FACEGEN_RACIALDATASTREAM,
            FACEGEN_UNKNOWN
        }

        internal FaceGenRacialData RacialData;
        internal Boolean DisplayReadErrors;

        internal void ResetCounters()
        {
            fixed (FaceGenRacialData* Data = &RacialData)
            {
                Module1.ResetCounters(Data);
            }
        }
        internal void SetNextData(float Data)
        {
            fixed (FaceGenRacialData* Target = &RacialData)
            {
                Module1.SetNextData(Target, Data);
            }
        }
        internal void SetNextSymVariable(float Data)
        {
            fixed (FaceGenRacialData* Target = &RacialData)
            {
                Module1.SetNextSymVariable(Target, Data);
            }
        }
        internal void SetNextAsymData(float Data)
        {
            fixed (FaceGenRacialData* Target = &RacialData)
            {
                Module1.SetNextAsymData(Target, Data);
            }
        }
    }
}

namespace FaceGenRacial
{
    enum GetFileEnum
    {
        OBLSAVE,
        FOSAVE,
        FGA,
        UNKNOWN
    }
}
