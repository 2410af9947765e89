// Stand-in for the command server that the agent connects to (Program.SocketServerAddress). It speaks
// socket.io 2 (EIO 3) on 127.0.0.1, prints each connection, each setIdentifier payload and each
// disconnect, and sends each line of its standard input, a JSON play command such as {"type":"Delivery"},
// to the connected agents as the event playSound.
const http = require('http');
const readline = require('readline');

const port = Number(process.env.PORT || 3000);
const server = http.createServer();
const io = require('socket.io')(server);

io.on('connection', (socket) => {
  console.log(`connected ${socket.id}`);
  socket.on('setIdentifier', (data) => console.log(`setIdentifier ${JSON.stringify(data)}`));
  socket.on('disconnect', (reason) => console.log(`disconnected ${socket.id} ${reason}`));
});

readline.createInterface({ input: process.stdin }).on('line', (line) => {
  if (!line.trim()) return;
  try {
    io.emit('playSound', JSON.parse(line));
    console.log(`sent playSound ${line}`);
  } catch (e) {
    console.log(`not JSON: ${line}`);
  }
});

server.listen(port, '127.0.0.1', () => console.log(`listening on 127.0.0.1:${port}`));
