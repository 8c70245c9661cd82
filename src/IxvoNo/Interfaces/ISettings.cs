/*
 * Reads, writes and deletes settings in two scopes, shared and private, and each holds string
 * values. A setting can be addressed by an enum key, where the Get, Set and Delete overloads pick
 * the scope by the key's type (SettingSharedKey or SettingPrivateKey). It can also be addressed by
 * a raw string through the named Shared and Private methods.
 */
using IxvoNo.Common.Promises;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.Interfaces
{
    public interface ISettings
    {
        IPromise<KeyValuePairs> GetAllShared();
        IPromise<string> Get(SettingSharedKey key);
        IPromise<string> GetShared(string key);
        IPromise Set(SettingSharedKey key, string value);
        IPromise SetShared(string key, string value);
        IPromise Delete(SettingSharedKey key);
        IPromise DeleteShared(string key);

        IPromise<KeyValuePairs> GetAllPrivate();
        IPromise<string> Get(SettingPrivateKey key);
        IPromise<string> GetPrivate(string key);
        IPromise Set(SettingPrivateKey key, string value);
        IPromise SetPrivate(string key, string value);
        IPromise Delete(SettingPrivateKey key);
        IPromise DeletePrivate(string key);
    }
}
