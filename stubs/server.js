// Stand-in for the RemoteLanded server, which is not part of this repository: serves one page on 127.0.0.1:4173.
const http = require("http");

http.createServer((request, response) => {
    response.writeHead(200, { "Content-Type": "text/html" });
    response.end("<!DOCTYPE html><title>RemoteLanded</title><h1>RemoteLanded</h1>\n");
}).listen(4173, "127.0.0.1");
