/*
 * Holds one node of a category tree: child categories keyed by string, sets of entries, unknown
 * entries and keywords, and a path, ratio and score. The constructor creates every collection
 * empty and stores the path, leaving ratio and score at zero.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Data.SqlClient;

namespace Belsarel.Utilities
{
    class Category
    {

        public Dictionary<string, Category> subCategories;
        public HashSet<string> entries;
        public HashSet<string> unknownEntries;

        public string path;
        public double ratio;
        public HashSet<string> keywords;
        public double score;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Category(String path)
        {
            subCategories = new Dictionary<string, Category>();
            entries = new HashSet<string>();
            unknownEntries = new HashSet<string>();
            keywords = new HashSet<string>();

            this.path = path;
        }
    }
}
