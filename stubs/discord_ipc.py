#!/usr/bin/env python3
# Stand-in for the Discord desktop client's local IPC: it serves the socket discord-ipc-0 that the
# DiscordRichPresence package connects to, answers its frames and prints each presence it is shown.
import json
import os
import socket
import struct
import threading

folder = next((os.environ[name] for name in ('XDG_RUNTIME_DIR', 'TMPDIR', 'TMP', 'TEMP') if os.environ.get(name)), '/temp')
path = os.path.join(folder, 'discord-ipc-0')


def send(conn, opcode, payload):
    # A frame: opcode and length (int32, little-endian), then that many bytes of JSON.
    data = json.dumps(payload).encode()
    conn.sendall(struct.pack('<ii', opcode, len(data)) + data)


def serve(conn):
    with conn:
        while True:
            head = conn.recv(8, socket.MSG_WAITALL)
            if len(head) < 8:
                break
            opcode, length = struct.unpack('<ii', head)
            message = json.loads(conn.recv(length, socket.MSG_WAITALL))
            if opcode == 0:
                send(conn, 1, {'cmd': 'DISPATCH', 'evt': 'READY', 'data': {'v': 1, 'user': {'id': '1', 'username': 'stand-in'}}})
            elif opcode == 1:
                data = None
                if message['cmd'] == 'SET_ACTIVITY':
                    data = message['args'].get('activity')
                    print('presence: ' + json.dumps(data) if data else 'presence cleared', flush=True)
                send(conn, 1, {'cmd': message['cmd'], 'nonce': message.get('nonce'), 'evt': None, 'data': data})
            elif opcode == 3:
                send(conn, 4, message)
            elif opcode == 2:
                break
    print('presence cleared', flush=True)


if os.path.exists(path):
    os.remove(path)
server = socket.socket(socket.AF_UNIX)
server.bind(path)
server.listen()
print('listening on ' + path, flush=True)
while True:
    threading.Thread(target=serve, args=(server.accept()[0],), daemon=True).start()
