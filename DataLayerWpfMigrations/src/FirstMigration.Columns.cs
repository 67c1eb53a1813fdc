/*
 * Defines fixed holders for the columns of six tables. Each slot is typed by its own generic
 * parameter and filled once through the constructor. FirstMigration's TableColumns methods create
 * one holder per table and pass one ColumnModel per column in order, so slot Cn carries the nth
 * column. The slot counts are 42 for CumulativeStats, 4 for Players, 2 each for DataMigrations and
 * SchemaVersion, 6 for HandHistories and 5 for Levels. Adding a column means adding a type
 * parameter, property and constructor argument here, and a builder call in TableColumns.
 */
namespace DataLayerWpf.Migrations
{
    public sealed partial class FirstMigration
    {
        // Column sets of the tables, by position (the shapes CreateTable reads its columns from).
        private sealed class CumulativeStatsColumnSet<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15, T16, T17, T18, T19, T20, T21, T22, T23, T24, T25, T26, T27, T28, T29, T30, T31, T32, T33, T34, T35, T36, T37, T38, T39, T40, T41, T42>
        {
            /// <summary>
            /// These are get-only properties: each is assigned once in the constructor and cannot
            /// be replaced afterwards.
            /// </summary>
            public T1 C1 { get; }
            public T2 C2 { get; }
            public T3 C3 { get; }
            public T4 C4 { get; }
            public T5 C5 { get; }
            public T6 C6 { get; }
            public T7 C7 { get; }
            public T8 C8 { get; }
            public T9 C9 { get; }
            public T10 C10 { get; }
            public T11 C11 { get; }
            public T12 C12 { get; }
            public T13 C13 { get; }
            public T14 C14 { get; }
            public T15 C15 { get; }
            public T16 C16 { get; }
            public T17 C17 { get; }
            public T18 C18 { get; }
            public T19 C19 { get; }
            public T20 C20 { get; }
            public T21 C21 { get; }
            public T22 C22 { get; }
            public T23 C23 { get; }
            public T24 C24 { get; }
            public T25 C25 { get; }
            public T26 C26 { get; }
            public T27 C27 { get; }
            public T28 C28 { get; }
            public T29 C29 { get; }
            public T30 C30 { get; }
            public T31 C31 { get; }
            public T32 C32 { get; }
            public T33 C33 { get; }
            public T34 C34 { get; }
            public T35 C35 { get; }
            public T36 C36 { get; }
            public T37 C37 { get; }
            public T38 C38 { get; }
            public T39 C39 { get; }
            public T40 C40 { get; }
            public T41 C41 { get; }
            public T42 C42 { get; }

            /// <summary>
            /// Arguments map straight to slots, c1 to C1 through c42 to C42, so swapping two
            /// arguments in the caller swaps those columns' definitions.
            /// </summary>
            public CumulativeStatsColumnSet(T1 c1, T2 c2, T3 c3, T4 c4, T5 c5, T6 c6, T7 c7, T8 c8, T9 c9, T10 c10, T11 c11, T12 c12, T13 c13, T14 c14, T15 c15, T16 c16, T17 c17, T18 c18, T19 c19, T20 c20, T21 c21, T22 c22, T23 c23, T24 c24, T25 c25, T26 c26, T27 c27, T28 c28, T29 c29, T30 c30, T31 c31, T32 c32, T33 c33, T34 c34, T35 c35, T36 c36, T37 c37, T38 c38, T39 c39, T40 c40, T41 c41, T42 c42)
            {
                C1 = c1;
                C2 = c2;
                C3 = c3;
                C4 = c4;
                C5 = c5;
                C6 = c6;
                C7 = c7;
                C8 = c8;
                C9 = c9;
                C10 = c10;
                C11 = c11;
                C12 = c12;
                C13 = c13;
                C14 = c14;
                C15 = c15;
                C16 = c16;
                C17 = c17;
                C18 = c18;
                C19 = c19;
                C20 = c20;
                C21 = c21;
                C22 = c22;
                C23 = c23;
                C24 = c24;
                C25 = c25;
                C26 = c26;
                C27 = c27;
                C28 = c28;
                C29 = c29;
                C30 = c30;
                C31 = c31;
                C32 = c32;
                C33 = c33;
                C34 = c34;
                C35 = c35;
                C36 = c36;
                C37 = c37;
                C38 = c38;
                C39 = c39;
                C40 = c40;
                C41 = c41;
                C42 = c42;
            }
        }

        /// <summary>
        /// Four slots, filled in the order PlayersColumns passes them: a non-nullable string of 128
        /// characters, two strings of up to 4000, and one of up to 128.
        /// </summary>
        private sealed class PlayersColumnSet<T1, T2, T3, T4>
        {
            public T1 C1 { get; }
            public T2 C2 { get; }
            public T3 C3 { get; }
            public T4 C4 { get; }

            public PlayersColumnSet(T1 c1, T2 c2, T3 c3, T4 c4)
            {
                C1 = c1;
                C2 = c2;
                C3 = c3;
                C4 = c4;
            }
        }

        /// <summary>
        /// Two slots; the first holds a non-nullable string of up to 100 characters.
        /// </summary>
        private sealed class DataMigrationsColumnSet<T1, T2>
        {
            public T1 C1 { get; }
            public T2 C2 { get; }

            public DataMigrationsColumnSet(T1 c1, T2 c2)
            {
                C1 = c1;
                C2 = c2;
            }
        }

        /// <summary>
        /// Six slots; HandHistoriesColumns puts its only Long column in C4 and a string with no
        /// length limit in C2.
        /// </summary>
        private sealed class HandHistoriesColumnSet<T1, T2, T3, T4, T5, T6>
        {
            public T1 C1 { get; }
            public T2 C2 { get; }
            public T3 C3 { get; }
            public T4 C4 { get; }
            public T5 C5 { get; }
            public T6 C6 { get; }

            public HandHistoriesColumnSet(T1 c1, T2 c2, T3 c3, T4 c4, T5 c5, T6 c6)
            {
                C1 = c1;
                C2 = c2;
                C3 = c3;
                C4 = c4;
                C5 = c5;
                C6 = c6;
            }
        }

        /// <summary>
        /// Five slots: a non-nullable 32-character string, three non-nullable Single columns, then
        /// a string of up to 32 whose nullability is left unset.
        /// </summary>
        private sealed class LevelsColumnSet<T1, T2, T3, T4, T5>
        {
            public T1 C1 { get; }
            public T2 C2 { get; }
            public T3 C3 { get; }
            public T4 C4 { get; }
            public T5 C5 { get; }

            public LevelsColumnSet(T1 c1, T2 c2, T3 c3, T4 c4, T5 c5)
            {
                C1 = c1;
                C2 = c2;
                C3 = c3;
                C4 = c4;
                C5 = c5;
            }
        }

        /// <summary>
        /// Two slots, both strings of up to 4000 characters; only the first is declared
        /// non-nullable.
        /// </summary>
        private sealed class SchemaVersionColumnSet<T1, T2>
        {
            public T1 C1 { get; }
            public T2 C2 { get; }

            public SchemaVersionColumnSet(T1 c1, T2 c2)
            {
                C1 = c1;
                C2 = c2;
            }
        }
    }
}
