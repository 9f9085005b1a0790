// Stand-in for the .NET PKCS#11 wrapper that 002_CyveZa was written against (see Wrapper.cs).
// This file: module, slots, tokens and sessions, each handing on to Pkcs11Interop's high-level API.
using System;
using System.Collections.Generic;
using System.Linq;
using Net.Pkcs11Interop.HighLevelAPI;
using Net.Sf.Pkcs11.Objects;
using Net.Sf.Pkcs11.Wrapper;
using P = Net.Pkcs11Interop.Common;

namespace Net.Sf.Pkcs11
{
    public enum UserType : uint
    {
        SO = (uint)P.CKU.CKU_SO,
        USER = (uint)P.CKU.CKU_USER,
    }

    /// <summary>
    /// A mechanism parameter: makes the Pkcs11Interop mechanism of the given type that carries it.
    /// </summary>
    public interface IMechanismParameters
    {
        IMechanism ToMechanism(CKM type, Pkcs11InteropFactories factories);
    }

    public class Mechanism
    {
        public Mechanism(CKM type)
        {
            Type = type;
        }

        public CKM Type { get; }

        public IMechanismParameters Parameters { get; set; }

        internal IMechanism ToInterop(Pkcs11InteropFactories factories) =>
            Parameters?.ToMechanism(Type, factories) ?? factories.MechanismFactory.Create((ulong)Type);
    }

    public class KeyPair
    {
        public PublicKey PublicKey { get; internal set; }
        public PrivateKey PrivateKey { get; internal set; }
    }

    /// <summary>
    /// A loaded PKCS#11 library (C_Initialize on load, C_Finalize on Dispose).
    /// </summary>
    public class Module : IDisposable
    {
        static readonly Pkcs11InteropFactories s_factories = new Pkcs11InteropFactories();
        readonly IPkcs11Library _library;

        Module(IPkcs11Library library)
        {
            _library = library;
            P11Module = new Pkcs11Module(library);
        }

        public static Module GetInstance(string path) =>
            new Module(TokenException.Call(() => s_factories.Pkcs11LibraryFactory.LoadPkcs11Library(s_factories, path, P.AppType.MultiThreaded)));

        public Pkcs11Module P11Module { get; }

        public bool IsDisposed { get; private set; }

        public Slot[] GetSlotList(bool tokenPresent) =>
            TokenException.Call(() => _library.GetSlotList(tokenPresent ? P.SlotsType.WithTokenPresent : P.SlotsType.WithOrWithoutTokenPresent))
                .Select(s => new Slot(s)).ToArray();

        /// <summary>
        /// The slot where a token was inserted or removed; with wait false, null when nothing happened yet.
        /// </summary>
        public Slot WaitForSlotEvent(bool wait)
        {
            bool occurred = false;
            ulong slotId = 0;
            TokenException.Call(() => _library.WaitForSlotEvent(wait ? P.WaitType.Blocking : P.WaitType.NonBlocking, out occurred, out slotId));
            return occurred ? GetSlotList(false).FirstOrDefault(s => s.SlotId == slotId) : null;
        }

        public void Dispose()
        {
            if (IsDisposed) return;
            IsDisposed = true;
            _library.Dispose();
        }
    }

    public class SlotInfo
    {
        public string SlotDescription { get; internal set; }
    }

    public class Slot
    {
        readonly ISlot _slot;

        internal Slot(ISlot slot)
        {
            _slot = slot;
            Token = new Token(slot);
        }

        public uint SlotId => (uint)_slot.SlotId;

        public SlotInfo SlotInfo => new SlotInfo { SlotDescription = TokenException.Call(() => _slot.GetSlotInfo()).SlotDescription };

        public Token Token { get; }
    }

    public class TokenInfo
    {
        public string Label { get; internal set; }
        public uint Flags { get; internal set; }
        public uint SessionCount { get; internal set; }
        public bool TokenInitialized { get; internal set; }
    }

    public class Token
    {
        readonly ISlot _slot;

        internal Token(ISlot slot)
        {
            _slot = slot;
        }

        /// <summary>
        /// Read from the token at each call.
        /// </summary>
        public TokenInfo TokenInfo
        {
            get
            {
                var info = TokenException.Call(() => _slot.GetTokenInfo());
                return new TokenInfo
                {
                    Label = info.Label,
                    Flags = (uint)info.TokenFlags.Flags,
                    SessionCount = (uint)info.SessionCount,
                    TokenInitialized = info.TokenFlags.TokenInitialized,
                };
            }
        }

        public Session OpenSession(bool readOnly) =>
            new Session(TokenException.Call(() => _slot.OpenSession(readOnly ? P.SessionType.ReadOnly : P.SessionType.ReadWrite)), _slot.Factories);
    }

    /// <summary>
    /// A session. The Init calls keep the mechanism and key; the call after them does the one-part operation.
    /// </summary>
    public class Session : IDisposable
    {
        readonly ISession _session;
        readonly Pkcs11InteropFactories _factories;
        Mechanism _mechanism;
        Key _key;

        internal Session(ISession session, Pkcs11InteropFactories factories)
        {
            _session = session;
            _factories = factories;
            HSession = (uint)session.SessionId;
        }

        public uint HSession { get; }

        public void Login(UserType userType, string pin) => TokenException.Call(() => _session.Login((P.CKU)(ulong)userType, pin));

        public void Logout() => TokenException.Call(() => _session.Logout());

        public void SetPIN(string oldPin, string newPin) => TokenException.Call(() => _session.SetPin(oldPin, newPin));

        public void InitPIN(string pin) => TokenException.Call(() => _session.InitPin(pin));

        public void FindObjectsInit(P11Attribute[] template) => TokenException.Call(() => _session.FindObjectsInit(ToInterop(template)));

        public P11Object[] FindObjects(int maxCount) =>
            TokenException.Call(() => _session.FindObjects(maxCount)).Select(Read).ToArray();

        public void FindObjectsFinal() => TokenException.Call(() => _session.FindObjectsFinal());

        public P11Object CreateObject(P11Object template) => Read(TokenException.Call(() => _session.CreateObject(ToInterop(template))));

        public void DestroyObject(P11Object obj) => TokenException.Call(() => _session.DestroyObject(obj.Handle));

        public KeyPair GenerateKeyPair(Mechanism mechanism, PublicKey publicKeyTemplate, PrivateKey privateKeyTemplate)
        {
            IObjectHandle publicKey = null, privateKey = null;
            Run(mechanism, m => _session.GenerateKeyPair(m, ToInterop(publicKeyTemplate), ToInterop(privateKeyTemplate), out publicKey, out privateKey));
            return new KeyPair { PublicKey = (PublicKey)Read(publicKey), PrivateKey = (PrivateKey)Read(privateKey) };
        }

        public P11Object GenerateKey(Mechanism mechanism, P11Object template) =>
            Read(Run(mechanism, m => _session.GenerateKey(m, ToInterop(template))));

        public byte[] WrapKey(Mechanism mechanism, Key wrappingKey, Key key) =>
            Run(mechanism, m => _session.WrapKey(m, wrappingKey.Handle, key.Handle));

        public Key UnwrapKey(Mechanism mechanism, Key unwrappingKey, byte[] wrappedKey, P11Object template) =>
            (Key)Read(Run(mechanism, m => _session.UnwrapKey(m, unwrappingKey.Handle, wrappedKey, ToInterop(template))));

        public void SignInit(Mechanism mechanism, Key key) => Init(mechanism, key);

        /// <summary>
        /// PKCS#11 ends the operation after C_Sign, so another Sign needs a new SignInit. This stub
        /// keeps the stored mechanism and key, so Sign can be repeated without one. With no Init
        /// call before it, the null mechanism throws in Run instead of giving
        /// CKR_OPERATION_NOT_INITIALIZED.
        /// </summary>
        public byte[] Sign(byte[] data) => Run(_mechanism, m => _session.Sign(m, _key.Handle, data));

        public void DecryptInit(Mechanism mechanism, Key key) => Init(mechanism, key);

        public byte[] Decrypt(byte[] data) => Run(_mechanism, m => _session.Decrypt(m, _key.Handle, data));

        public void EncryptInit(Mechanism mechanism, Key key) => Init(mechanism, key);

        public byte[] Encrypt(byte[] data) => Run(_mechanism, m => _session.Encrypt(m, _key.Handle, data));

        public void Dispose() => TokenException.Call(() => _session.Dispose());

        /// <summary>
        /// SignInit, DecryptInit and EncryptInit only store the mechanism and key. Unlike
        /// C_SignInit, C_DecryptInit and C_EncryptInit in PKCS#11, nothing reaches the token here.
        /// A key or mechanism the token refuses therefore fails at the following Sign, Decrypt or
        /// Encrypt, which does the init and the single-part operation in one Pkcs11Interop call.
        /// </summary>
        void Init(Mechanism mechanism, Key key)
        {
            _mechanism = mechanism;
            _key = key;
        }

        T Run<T>(Mechanism mechanism, Func<IMechanism, T> call)
        {
            using (var m = mechanism.ToInterop(_factories))
                return TokenException.Call(() => call(m));
        }

        void Run(Mechanism mechanism, Action<IMechanism> call) => Run(mechanism, m => { call(m); return 0; });

        List<IObjectAttribute> ToInterop(IEnumerable<P11Attribute> attributes) =>
            attributes.Where(a => a.IsAssigned).Select(a => a.ToInterop(_factories.ObjectAttributeFactory)).ToList();

        List<IObjectAttribute> ToInterop(P11Object template) => ToInterop(template.Attributes);

        /// <summary>
        /// The object of the handle, typed by its class, key type and certificate type, with every attribute
        /// the token lets it read.
        /// </summary>
        P11Object Read(IObjectHandle handle)
        {
            var kinds = TokenException.Call(() => _session.GetAttributeValue(handle,
                new List<P.CKA> { P.CKA.CKA_CLASS, P.CKA.CKA_KEY_TYPE, P.CKA.CKA_CERTIFICATE_TYPE }));
            uint? Kind(int i) => kinds[i].CannotBeRead ? (uint?)null : (uint)kinds[i].GetValueAsUlong();
            var obj = P11Object.Create((CKO)Kind(0), (CKK?)Kind(1), (CKC?)Kind(2));
            obj.Handle = handle;
            var attributes = obj.Attributes.ToList();
            var values = TokenException.Call(() => _session.GetAttributeValue(handle, attributes.Select(a => (ulong)a.Type).ToList()));
            for (int i = 0; i < attributes.Count; i++)
                if (!values[i].CannotBeRead)
                    attributes[i].Read(values[i]);
            return obj;
        }
    }
}
