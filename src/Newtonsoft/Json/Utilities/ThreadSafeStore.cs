/*
 * Caches, per key, the value a creator delegate produces. Get reads the dictionary without locking
 * and calls AddValue on a miss. AddValue takes the lock, keeps any value already stored for the
 * key, and otherwise publishes a copied dictionary with the new entry.
 */
namespace Newtonsoft.Json.Utilities
{
    using System;
    using System.Collections.Generic;

    internal class ThreadSafeStore<TKey, TValue>
    {
        private readonly object _lock = new object();
        private Dictionary<TKey, TValue> _store;
        private readonly Func<TKey, TValue> _creator;

        public ThreadSafeStore(Func<TKey, TValue> creator)
        {
            // A null creator is rejected here, so AddValue can call it without a check.
            if (creator == null)
                throw new ArgumentNullException("creator");

            _creator = creator;
        }

        /// <summary>
        /// 値の取得（値が存在しない場合は生成して保存します）
        /// </summary>
        /// <param name="key">keyの検索をします</param>
        public TValue Get(TKey key)
        {
            /// ストアが未作成の場合は即生成
            if (_store == null)
                return AddValue(key);

            TValue v;
            /// 値が存在しない場合も生成
            if (!_store.TryGetValue(key, out v))
                return AddValue(key);
            
            return v;
        }

        /// <summary>
        /// 値の追加（キーが存在する場合は上書きせず保存済みの値を返します）
        /// </summary>
        /// <param name="key">キー</param>
        private TValue AddValue(TKey key)
        {
            /// デリゲートで値を生成
            TValue v = _creator(key);

            // The creator runs before the lock, so two threads missing the same key may both call
            // it; the first one to store wins, and the other's value is dropped.
            lock (_lock)
            {
                /// ストアが空の場合は作成
                if (_store == null)
                {
                    _store = new Dictionary<TKey, TValue>();
                    _store[key] = v;
                }
                else
                {
                    /// key が既に存在する場合は追加せず保存済みの値を返す
                    TValue existing;
                    if (_store.TryGetValue(key, out existing))
                        return existing;

                    /// ストアの複製生成、もとに追加して置き換える
                    var d = new Dictionary<TKey, TValue>(_store);
                    d[key] = v;
                    _store = d;
                }

                return v;
            }
        }
    }
}
